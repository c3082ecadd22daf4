/*
 * Adds a thing's stored water to the stat one for one and explains it as a plus line. Things
 * without water storage get no change and no line.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class WaterMassStat : StatPart
    {
        public override void TransformValue(StatRequest req, ref float val)
        {
            val += (req.Thing as ThingWithComps)?.GetComp<CompWaterStorage>()?.WaterStorage ?? 0f;
        }

        public override string ExplanationPart(StatRequest req)
        {
            var storage = (req.Thing as ThingWithComps)?.GetComp<CompWaterStorage>();
            return storage == null ? null : "HyWater".Translate() + ": +" + storage.WaterStorage.ToString("0.##");
        }
    }
}
