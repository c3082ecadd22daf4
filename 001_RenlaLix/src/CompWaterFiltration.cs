/*
 * Props whose constructor makes CompWaterFiltration the comp they create; that comp adds no
 * behaviour.
 */
using Verse;

namespace RenlaLix
{
    public class CompProperties_WaterFiltration : CompProperties
    {
        public CompProperties_WaterFiltration()
        {
            compClass = typeof(CompWaterFiltration);
        }
    }

    public class CompWaterFiltration : ThingComp
    {
    }
}
