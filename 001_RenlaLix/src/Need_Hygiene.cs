/*
 * Hygiene falls by 150 ticks' share of fallPerDay each interval; clean adds the given amount
 * straight to the current level.
 */
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class Need_Hygiene : Need
    {
        public Need_Hygiene(Pawn pawn) : base(pawn)
        {
        }

        public override void NeedInterval()
        {
            CurLevel -= def.fallPerDay * 150f / GenDate.TicksPerDay;
        }

        public void clean(float amount)
        {
            CurLevel += amount;
        }
    }
}
