/*
 * Holds a target temperature for its thing. Initialize sets it from the props' default; it is
 * saved under targetTemperature; and two gizmos move it down or up by one degree, each time
 * clamped to the props' minimum and maximum.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class CompThermostat : ThingComp
    {
        public float targetTemperature;

        public CompProperties_Thermostat Props => (CompProperties_Thermostat)props;

        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            targetTemperature = Props.defaultTargetTemperature;
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            // A save without this key loads the props' default; on saving, a value equal to the
            // default is not written.
            Scribe_Values.Look(ref targetTemperature, "targetTemperature", Props.defaultTargetTemperature);
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            // Example: with a minimum of 10 and a target of 10, pressing down leaves it at 10;
            // pressing up gives 11.
            yield return new Command_Action
            {
                defaultLabel = "CommandThermostatDown".Translate(),
                action = () => targetTemperature = Mathf.Clamp(targetTemperature - 1f, Props.minTargetTemperature, Props.maxTargetTemperature)
            };
            yield return new Command_Action
            {
                defaultLabel = "CommandThermostatUp".Translate(),
                action = () => targetTemperature = Mathf.Clamp(targetTemperature + 1f, Props.minTargetTemperature, Props.maxTargetTemperature)
            };
        }
    }
}
