/*
 * A building whose Working check passes only when it is flicked on, powered if it has a power
 * comp, not broken down if it can break, and holding water in its CompWaterFillable.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class Building_FillableThing : Building
    {
        public float cleanedPerTick = 0.0005f;
        public List<Pawn> occupants = new List<Pawn>();

        public AcceptanceReport Working()
        {
            var power = GetComp<CompPowerTrader>();
            var breakdown = GetComp<CompBreakdownable>();
            // The thing must carry a CompWaterFillable; the power and breakdown comps are optional
            // and pass when absent.
            return FlickUtility.WantsToBeOn(this)
                   && (power == null || power.PowerOn)
                   && (breakdown == null || !breakdown.BrokenDown)
                   && GetComp<CompWaterFillable>().HasFuel;
        }
    }
}
