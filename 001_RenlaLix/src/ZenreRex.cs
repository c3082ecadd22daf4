/*
 * A mote def and a sound def, bound at load by field name.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    [DefOf]
    public static class ZenreRex
    {
        public static ThingDef Mote_Sewage;
        public static SoundDef sprinklers;
    }
}
