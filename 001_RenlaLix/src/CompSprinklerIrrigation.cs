/*
 * Before each base tick, on its 60-tick check, sets ShouldSpray when any in-bounds cell within the
 * radius has fertile terrain and irrigation below 100.
 */
using System.Linq;
using Verse;

namespace RenlaLix
{
    public class CompSprinklerIrrigation : CompSprinkler
    {
        public override void CompTick()
        {
            // Only read on the base tick's 60-tick check, so only worked out then.
            if (parent.IsHashIntervalTick(60))
            {
                var map = parent.Map;
                var grid = DubUtils.Hygiene(map).IrrigationGrid;
                // Index 0 of the radial pattern is the parent's own cell, so that cell counts as
                // well.
                ShouldSpray = Enumerable.Range(0, GenRadial.NumCellsInRadius(radius))
                    .Select(i => parent.Position + GenRadial.RadialPattern[i])
                    .Any(c => c.InBounds(map) && c.GetTerrain(map).fertility > 0f && grid.ValueAtFloat(c) < 100f);
            }

            base.CompTick();
        }
    }
}
