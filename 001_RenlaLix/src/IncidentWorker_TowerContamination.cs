/*
 * Contaminates the water in one randomly chosen storage tower on a map. ContaminableTowers picks
 * towers on pipe nets without a filter that still hold water and are not already contaminated. The
 * same query gates CanFireNowSub, so firing normally finds a candidate. TryExecuteWorker then
 * marks that tower Contaminated and sends a letter pointing at it.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace RenlaLix
{
	internal class IncidentWorker_TowerContamination : IncidentWorker
	{
        public IEnumerable<CompWaterStorage> ContaminableTowers(Map map)
        {
            return DubUtils.PipeNet(map).PipeNets.Where(x => x.WaterTowers.Any() && !x.HasFilter).SelectMany(x => x.WaterTowers).Where(x => x.WaterQuality != ContaminationLevel.Contaminated && x.WaterStorage > 0);
        }

		public override bool CanFireNowSub(IncidentParms parms)
		{
			var map = (Map)parms.target;
			
			return ContaminableTowers(map).Any();
		}

		public override bool TryExecuteWorker(IncidentParms parms)
		{
			var map = (Map)parms.target;
			if (!ContaminableTowers(map).TryRandomElement(out var storage))
			{
				return false;
			}
			storage.WaterQuality = ContaminationLevel.Contaminated;
			SendStandardLetter(parms, storage.parent);
			return true;
		}
	}
}
