/*
 * Holds the thermostat settings: the target defaults to 20 within a range of -50 to 50, and the
 * constructor binds these properties to CompThermostat.
 */
using Verse;

namespace RenlaLix
{
    public class CompProperties_Thermostat : CompProperties
    {
        public float defaultTargetTemperature = 20f;
        public float maxTargetTemperature = 50f;
        public float minTargetTemperature = -50f;

        public CompProperties_Thermostat()
        {
            compClass = typeof(CompThermostat);
        }
    }
}
