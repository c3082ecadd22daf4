using System.Linq;
using Verse;

namespace RenlaLix
{
    public class CompSprinklerFire : CompSprinkler
    {
        public override bool ShouldIrrigate => false;

        public override void CompTick()
        {
            // Only read on the base tick's 60-tick check, so only worked out then.
            if (parent.IsHashIntervalTick(60))
            {
                var map = parent.Map;
                ShouldSpray = Enumerable.Range(0, GenRadial.NumCellsInRadius(radius))
                    .Select(i => parent.Position + GenRadial.RadialPattern[i])
                    .Any(c => c.InBounds(map) && c.ContainsStaticFire(map));
            }

            base.CompTick();
        }
    }
}
