using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    /// <summary>
    /// Drain-level slider for one or more tanks. When several tanks are selected, the merged gizmo
    /// collects every tank, and one slider sets them all.
    /// </summary>
    [StaticConstructorOnStartup]
    public class Command_SetTargetDrainLevel : Command
    {
        public CompSepticTank refuelable;
        private List<CompSepticTank> refuelables;

        public override void ProcessInput(Event ev)
        {
            string TextGetter(int x)
            {
                return "SetTargetFuelLevel".Translate(x);
            }

            base.ProcessInput(ev);
            if(refuelables == null)
            {
                refuelables = new List<CompSepticTank>();
            }

            // The clicked gizmo's own tank may already be in the list. This check keeps it from
            // being added twice.
            if(!refuelables.Contains(refuelable))
            {
                refuelables.Add(this.refuelable);
            }

            // Slider runs 10–100 and stores value/100, so the level is 0.1–1.0. It starts at the
            // clicked tank's current level.
            var window = new Dialog_Slider(TextGetter, 10, 100, delegate(int value)
            {
                for(var i = 0; i < refuelables.Count; i++)
                {
                    refuelables[i].SetPcntToEmpty(value / 100f);
                }
            }, (int)(refuelable.PcntToEmpty * 100f));
            Find.WindowStack.Add(window);
        }

        public override bool InheritInteractionsFrom(Gizmo other)
        {
            if(refuelables == null)
            {
                refuelables = new List<CompSepticTank>();
            }

            // Gathers the other selected tank into this gizmo's list. Returning false leaves the
            // other gizmo's action out of the merge.
            refuelables.Add(((Command_SetTargetDrainLevel)other).refuelable);
            return false;
        }
    }
}
