/*
 * A job that reserves nothing and waits 60 ticks. It then leaves faeces filth on the pawn's cell
 * and sets the pawn's bladder need to 1.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace RenlaLix
{
    public class JobDriver_HaveWildPoo : JobDriver
    {
        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            return true;
        }

        public override IEnumerable<Toil> MakeNewToils()
        {
            yield return Toils_General.Wait(60, TargetIndex.None);
            yield return new Toil
            {
                initAction = () =>
                {
                    FilthMaker.TryMakeFilth(pawn.Position, pawn.Map, DubDef.FilthFaeces);
                    // The pawn must have a Need_Bladder, because TryGetNeed gives null otherwise.
                    pawn.needs.TryGetNeed<Need_Bladder>().CurLevel = 1f;
                }
            };
        }
    }
}
