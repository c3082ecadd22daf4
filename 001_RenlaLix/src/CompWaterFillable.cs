/*
 * A refuelable comp whose fuel is water from the plumbing. Every 60 ticks, when not full, it takes
 * the first sewage-mode pipe found in its own cells and pulls water from each water tower on that
 * pipe's net, until it is full or the towers are empty.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class CompWaterFillable : CompRefuelable
    {
        public override void CompTick()
        {
            base.CompTick();
            if (!parent.IsHashIntervalTick(60) || Fuel >= Props.fuelCapacity)
            {
                return;
            }

            // Its own pipe or one under it: every thing in its cells, itself included.
            var pipe = parent.OccupiedRect().Cells
                .SelectMany(c => parent.Map.thingGrid.ThingsAt(c).OfType<ThingWithComps>())
                .SelectMany(t => t.GetComps<CompPipe>())
                .FirstOrDefault(p => p.mode == PipeType.Sewage);
            if (pipe == null)
            {
                return;
            }

            foreach (var tower in pipe.pipeNet.WaterTowers)
            {
                // Example: capacity 100, fuel 70 and a tower holding 50 give 30, which leaves 20
                // in the tower; once full, later towers give 0.
                var amount = Mathf.Min(tower.WaterStorage, Props.fuelCapacity - Fuel);
                tower.WaterStorage -= amount;
                Refuel(amount);
            }
        }
    }
}
