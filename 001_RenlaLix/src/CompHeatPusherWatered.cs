/*
 * Pushes heat only when the base rules allow it and the parent's refuelable comp holds fuel.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class CompHeatPusherWatered : CompHeatPusher
    {
        public override bool ShouldPushHeatNow => base.ShouldPushHeatNow && parent.GetComp<CompRefuelable>().HasFuel;
    }
}
