/*
 * Data classes filled from XML: PollutionDef lists terrain and thing defNames with toxicity, and
 * Needy extends NeedDef with race, body and hediff exemption lists.
 */
using Verse;
using System.Collections.Generic;

namespace RenlaLix
{
	public class PollutionType
	{
		public string defName;

		public float toxicity;
	}
	public class PollutionDef : Def
	{
		public List<PollutionType> TerrainTypes;
		public List<PollutionType> ThingTypes;
	}
	public class Exemptions 
	{ 
		public List<string> RaceDefs;
		public List<string> BodyDefs;
		public List<string> Hediffs;
	}
	public class Needy : RimWorld.NeedDef { public Exemptions Exemptions; }
}
