/*
 * Hydrotherapy heals each injury on the pawn by 0.002 when hot and 0.001 otherwise. The injuries
 * are copied to a list first, because healing can remove them.
 */
using System.Linq;
using Verse;

namespace RenlaLix
{
    public static class SanitationUtil
    {
        public static void Hydrotherapy(Pawn pawn, Building_FillableThing tub, bool hot)
        {
            foreach (var injury in pawn.health.hediffSet.hediffs.OfType<Hediff_Injury>().ToList())
            {
                injury.Heal(hot ? 0.002f : 0.001f);
            }
        }
    }
}
