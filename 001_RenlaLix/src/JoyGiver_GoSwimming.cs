/*
 * Offers a swimming job at a fillable tub that is warm, working and not forbidden. It refuses tubs
 * exposed to the outdoors when going outside is not enjoyable now or the rain rate exceeds 0.1.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace RenlaLix
{
    public class JoyGiver_GoSwimming : JoyGiver_InteractBuilding
    {
        public override bool CanDoDuringGathering
        {
            get
            {
                return true;
            }
        }

        public override Job TryGivePlayJob(Pawn pawn, Thing t)
        {
            if ((t.Position.UsesOutdoorTemperature(t.Map) || t.GetRoom(RegionType.Set_All).TouchesMapEdge) && (!JoyUtility.EnjoyableOutsideNow(pawn) || pawn.Map.weatherManager.curWeather.rainRate > 0.1f)
                )
            {
                return null;
            }
            // The ambient temperature must be above 19.
            if (t is Building_FillableThing tub && t.AmbientTemperature > 19.0 && tub.Working().Accepted && !t.IsForbidden(pawn))
            {
                return JobMaker.MakeJob(base.def.jobDef, t);
            }
            return null;
        }
    }
}
