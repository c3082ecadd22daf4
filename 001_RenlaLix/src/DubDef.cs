/*
 * Defs bound at load by name: each static field receives the def of its own type whose defName
 * matches the field name.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    [DefOf]
    public static class DubDef
    {
        public static ThingDef PrimitiveWell;
        public static ThingDef FilthFaeces;
        public static TerrainDef Marsh;
        public static StatDef BladderRateMultiplier;
        public static DesignationDef RemoveSewageDes;
        public static HediffDef Washing;
        public static EffecterDef WashingEffect;
        public static JobDef haveWildPoo;
    }
}
