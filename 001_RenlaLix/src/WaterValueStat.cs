/*
 * Adds a hundredth of a thing's stored water to the stat and lists that amount; 500 water gives
 * +5. Without water storage, there is no change and no line.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class WaterValueStat : StatPart
    {
        public override void TransformValue(StatRequest req, ref float val)
        {
            val += ((req.Thing as ThingWithComps)?.GetComp<CompWaterStorage>()?.WaterStorage ?? 0f) * 0.01f;
        }

        public override string ExplanationPart(StatRequest req)
        {
            var storage = (req.Thing as ThingWithComps)?.GetComp<CompWaterStorage>();
            return storage == null ? null : "HyWater".Translate() + ": +" + (storage.WaterStorage * 0.01f).ToString("0.##");
        }
    }
}
