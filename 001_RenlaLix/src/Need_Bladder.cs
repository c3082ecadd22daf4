/*
 * Each interval lowers the bladder by 150 ticks' share of fallPerDay, times the pawn's bladder
 * rate stat.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class Need_Bladder : Need
    {
        public Need_Bladder(Pawn pawn) : base(pawn)
        {
        }

        public override void NeedInterval()
        {
            CurLevel -= def.fallPerDay * pawn.GetStatValue(DubDef.BladderRateMultiplier) * 150f / GenDate.TicksPerDay;
        }
    }
}
