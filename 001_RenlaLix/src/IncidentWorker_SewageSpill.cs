using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace RenlaLix
{
	internal class IncidentWorker_SewageSpill : IncidentWorker
	{
		public override bool CanFireNowSub(IncidentParms parms)
		{
			// Fires only when the map has a pipe net with at least one sewer.
			return DubUtils.PipeNet((Map)parms.target).PipeNets.Any(x => x.Sewers.Any());
		}

		public override bool TryExecuteWorker(IncidentParms parms)
		{
			var map = (Map)parms.target;
			if (!DubUtils.PipeNet(map).PipeNets.Where(x => x.Sewers.Any()).SelectMany(x => x.Pipes).TryRandomElement(out var pipe))
			{
				return false;
			}
			var pipePosition = pipe.parent.Position;
			// The chosen pipe is destroyed and the filth is placed near the spot where it stood.
			pipe.parent.Destroy(DestroyMode.KillFinalize);
			var filth = ThingMaker.MakeThing(DubDef.FilthFaeces) as Filth;

			// Called by reflection, so a change to this method's parameter list breaks it only at
			// runtime. The found spot comes back through the out argument, args[4].
			var args = new object[] { pipePosition, map, filth, true, IntVec3.Invalid, null };
			AccessTools.Method(typeof(GenPlace), "TryFindPlaceSpotNear").Invoke(null, args);
			GenSpawn.Spawn(filth, (IntVec3)args[4], map);

			// Sets thickness directly, then thickens once more.
			filth.thickness = 20;
			filth.ThickenFilth();
			SendStandardLetter(parms, filth);
			return true;
		}
	}
}
