/*
 * Patches loaded defs at startup: when the game resolves references for this def, it tags drinks
 * with WaterExt, strips quality comps, builds pollution and water-terrain lookup lists, and adds
 * bladder factors and stat parts. Depending on mod settings, it also adds or removes pipe and
 * water-fuel comps on buildings from other mods. Most steps change shared defs in place, and
 * GivePipe and GiveFuel are the add-or-remove helpers that the link steps go through. The static
 * lists and the fixture cache are filled here and read elsewhere, so they hold data only after def
 * resolution has run.
 */
extern alias MultiplayerAPI;
using Verse;

using System.Collections.Generic;
using System.Linq;
using Multiplayer.API;
using System.Reflection;

using RimWorld;
using System;

namespace RenlaLix
{
 
	
	public class DefExtensions : Def
	{
		/// <summary>
		/// Filled by ResolvePollution with one entry per XML pollution name that matched a loaded
		/// def; names with no matching def are left out.
		/// </summary>
		public static List<TerrainPollutionType> TerrainPollutionTypes = new List<TerrainPollutionType>();
		public static List<ThingPollutionType> ThingPollutionTypes = new List<ThingPollutionType>();

		/// <summary>
		/// Filled by ResolveSurfaceWater with the terrains that carry one of the three water tags
		/// below.
		/// </summary>
		public static List<TerrainDef> TaggedTerrains = new List<TerrainDef>();

		/// <summary>
		/// Adds a sewage-mode pipe comp when Switch is true and none exists, and removes the first
		/// existing pipe comp when Switch is false. Otherwise the def is left alone, so repeated
		/// calls with the same flag change nothing, and an existing comp keeps its own mode.
		/// </summary>
		public void GivePipe(bool Switch,ThingDef item)
		{
			var comp = item.comps.OfType<CompProperties_Pipe>().FirstOrDefault();
			if (comp is null)
			{
				if (Switch)
				{
					comp = new CompProperties_Pipe { mode = RenlaLix.PipeType.Sewage};
					item.comps.Add(comp);
				}
			}
			else if (!Switch)
			{
				item.comps.Remove(comp);
			}
		}
		/// <summary>
		/// Same add-or-remove pattern as GivePipe, but for a refuelable comp. When one already
		/// exists and Switch is true, its capacity, rate and label are not updated. When Switch is
		/// false, the existing refuelable comp is removed, whichever code added it.
		/// </summary>
		public void GiveFuel(bool Switch, ThingDef item, float cap, float rate, string lab)
		{
			var comp = item.comps.OfType<CompProperties_Refuelable>().FirstOrDefault();
			if (comp is null)
			{
				if (Switch)
				{
					comp = new CompProperties_Refuelable
					{
						consumeFuelOnlyWhenUsed = true,
						drawOutOfFuelOverlay = false,
						drawFuelGaugeInMap = false,
						fuelLabel = lab,
						fuelCapacity = cap,
						fuelConsumptionRate = rate,
						fuelFilter = new ThingFilter()
					};
					item.comps.Add(comp);
				}
			}
			else if (!Switch)
			{
				item.comps.Remove(comp);
			}
		}

		/// <summary>
		/// Cache behind FixtureDefs; null until the first read.
		/// </summary>
		static HashSet<ThingDef> _FixtureDefs = null;

		/// <summary>
		/// Exact defNames that SetupDrinks looks up; a new array is built on each read. A name
		/// listed twice is harmless, because a def that already carries WaterExt is skipped.
		/// </summary>
		public string[] drinkDefsToLookfor
		{
			get
			{
				return new string[]
				{
					"Cuptea", 
					"Coffee", 
					"Fruitdrink", 
					"smoothie",
					"RC2_EnergyDrink",
					"RC2_IcedTea",
					"RC2_HotCocoa",
					"RC2_Coffee",
					"RC2_GreenTea",
					"RC2_FruitSoda",
					"RC2_LiquidCheese",
					"RC2_TonicSoda",
					"RC2_Eggnog",
					"RC2_VegetableJuice",
					"RC2_AgaveNectar",
					"RC2_GreenTea",
					"RC2_MealJuice",
				};
			}
		}

		/// <summary>
		/// Marks drinks with WaterExt in two ways: the children of the VG_Sodas category if it
		/// exists, and the named defs above that are loaded. It then gathers every ThingDef
		/// carrying WaterExt, including those tagged in XML, into WaterExt.Drinks. The gathering
		/// must come last so that the defs tagged here are included.
		/// </summary>
		public void SetupDrinks()
		{
			var sodas = DefDatabase<ThingCategoryDef>.GetNamed("VG_Sodas", false);
			if (sodas != null)
			{
				foreach(var soda in sodas.childThingDefs)
                {
					if (!soda.HasModExtension<WaterExt>())
					{
						// A def with no extensions has a null list, so one is created before
						// adding.
						if (soda.modExtensions == null)
							soda.modExtensions = new List<DefModExtension>();
						soda.modExtensions.Add(new WaterExt());
					}
				}
			}
			foreach (var s in drinkDefsToLookfor)
			{
				var thing = DefDatabase<ThingDef>.defsByName.TryGetValue(s);
				if (thing != null)
				{
					if (!thing.HasModExtension<WaterExt>())
					{
						if (thing.modExtensions == null)
							thing.modExtensions = new List<DefModExtension>();
						thing.modExtensions.Add(new WaterExt());
					}
				}
			}

			var Goodthings = from x in DefDatabase<ThingDef>.AllDefs where x.HasModExtension<WaterExt>() select x;
			foreach(var thing in Goodthings)
            {
				WaterExt.Drinks.Add(thing);
            }
		}
		/// <summary>
		/// Only strips comps: with QualityComps off, art and quality comps are removed from each
		/// ThingDef in this mod's own content pack. With it on, nothing is added back here.
		/// </summary>
		public void ToggleFixtureQuality()
        {
			foreach (var def in RenlaLixMod.Settings.Mod.Content.AllDefs.ToList())
			{
				var thing = def as ThingDef;
				if (thing != null && thing.comps != null)
				{
					if (!RenlaLixMod.Settings.QualityComps)
					{
						thing.comps.RemoveAll(x => x is CompProperties_Art);
						// Removes any comp whose class is CompQuality or a subclass of it.
						thing.comps.RemoveAll(x => typeof(CompQuality).IsAssignableFrom(x.compClass));
					}

				}
			}
		}

		/// <summary>
		/// Built lazily on first read from the primitive well plus every ThingDef whose thingClass
		/// is Building_AssignableFixture or a subclass. It is never rebuilt, so the first read must
		/// come after all defs are loaded.
		/// </summary>
		public static HashSet<ThingDef> FixtureDefs
		{
			get
			{
				if (_FixtureDefs != null)
					return _FixtureDefs;
				_FixtureDefs = new HashSet<ThingDef>();
				_FixtureDefs.Add(DubDef.PrimitiveWell);
				foreach (var thingDef in DefDatabase<ThingDef>.AllDefsListForReading)
				{
					if (typeof(Building_AssignableFixture).IsAssignableFrom(thingDef.thingClass))
					{
						_FixtureDefs.Add(thingDef);
					}
				}
				return _FixtureDefs;
			}
		}

		
		/// <summary>
		/// Tag strings written onto terrain defs: marsh gets dbh_s_water, shallow, deep and moving
		/// water get dbh_water, and ocean terrains get dbh_ocean.
		/// </summary>
		public static string dbh_s_water = "dbh_s_water";
		public static string dbh_water = "dbh_water";
		public static string dbh_ocean = "dbh_ocean";

		

		/// <summary>
		/// Reads the PollutionDef named PollutionTypes and turns each defName entry into a typed
		/// entry that holds the resolved def and its toxicity. Unknown names are skipped silently,
		/// and the static lists are appended to, not cleared.
		/// </summary>
		public void ResolvePollution()
		{
			var poll = DefDatabase<PollutionDef>.GetNamed("PollutionTypes");
			foreach(var type in poll.ThingTypes)
			{
				var def = DefDatabase<ThingDef>.GetNamedSilentFail(type.defName);
				if(def != null)
				{
					var tPollType = new ThingPollutionType
					{
						def = def,
						toxicity = type.toxicity
					};
					ThingPollutionTypes.Add(tPollType);
				}
			}

			foreach (var type in poll.TerrainTypes)
			{
				var def = DefDatabase<TerrainDef>.GetNamedSilentFail(type.defName);
				if (def != null)
				{
					var tPollType = new TerrainPollutionType
					{
						def = def,
						toxicity = type.toxicity
					};
					TerrainPollutionTypes.Add(tPollType);
				}
			}
		}

        /// <summary>
        /// Works in two passes: the first tags the known water terrains, the second collects every
        /// terrain with any of the three tags. Terrains that XML tags with the same strings are
        /// therefore collected too.
        /// </summary>
        public void ResolveSurfaceWater()
        {
			var allTerrains = DefDatabase<TerrainDef>.AllDefsListForReading;

            foreach (var x in allTerrains)
            {
				if (x == DubDef.Marsh)
				{
					if (x.tags is null)
						x.tags = new List<string>();
					x.tags.Add(dbh_s_water);
				}
				else if (x == TerrainDefOf.WaterShallow || x == TerrainDefOf.WaterMovingShallow || x == TerrainDefOf.WaterDeep || x == TerrainDefOf.WaterMovingChestDeep)
				{
					if (x.tags is null)
						x.tags = new List<string>();
					x.tags.Add(dbh_water);
				}
				else if (x == TerrainDefOf.WaterOceanDeep || x == TerrainDefOf.WaterOceanShallow)
				{
					if (x.tags is null)
						x.tags = new List<string>();
					x.tags.Add(dbh_ocean);
				}
			}

			foreach(var x in allTerrains)
            {
				if (x.HasTag(dbh_s_water))
					TaggedTerrains.Add(x);
				if (x.HasTag(dbh_water))
					TaggedTerrains.Add(x);
				if (x.HasTag(dbh_ocean))
					TaggedTerrains.Add(x);
			}
		}

		/// <summary>
		/// For each known refinery def that is present, adds or removes a pipe and a water fuel
		/// comp according to the Rimefeller link setting. The crude cracker gets capacity 500 and
		/// the others 100, all at rate 1.
		/// </summary>
		public void RimefellerLink()
		{
			var linkEnabled = RenlaLixMod.Settings.RimefellerLink;
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("CrudeCracker", out var CrudeCracker))
			{
				GivePipe(linkEnabled, CrudeCracker);
				GiveFuel(linkEnabled, CrudeCracker, 500f, 1f, "HyWater".Translate());
			}
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("SynthyleneRefiner", out var SynthyleneRefiner))
			{
				GivePipe(linkEnabled, SynthyleneRefiner);
				GiveFuel(linkEnabled, SynthyleneRefiner, 100f, 1f, "HyWater".Translate());
			}
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("SynthreadRefiner", out var SynthreadRefiner))
			{
				GivePipe(linkEnabled, SynthreadRefiner);
				GiveFuel(linkEnabled, SynthreadRefiner, 100f, 1f, "HyWater".Translate());
			}
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("SynthamideRefiner", out var SynthamideRefiner))
			{
				GivePipe(linkEnabled, SynthamideRefiner);
				GiveFuel(linkEnabled, SynthamideRefiner, 100f, 1f, "HyWater".Translate());
			}
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("HyperweaveRefiner", out var HyperweaveRefiner))
			{
				GivePipe(linkEnabled, HyperweaveRefiner);
				GiveFuel(linkEnabled, HyperweaveRefiner, 100f, 1f, "HyWater".Translate());
			}
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("SMCrudeCracker", out var SMCrudeCracker))
			{
				GivePipe(linkEnabled, SMCrudeCracker);
				GiveFuel(linkEnabled, SMCrudeCracker, 100f, 1f, "HyWater".Translate());
			}
		}
		public void AddStatworkers()
		{
			// Exceptions thrown while adjusting the hediff stages are swallowed, so the stat parts
			// below are still added.
			try
			{
				foreach (var hediffStage in HediffDefOf.FoodPoisoning.stages)
				{
					// Sets the BladderRateMultiplier factor to 1.1 in every food poisoning stage;
					// the loop below sets 1.2 for each alcohol high stage.
					StatUtility.SetStatValueInList(ref hediffStage.statFactors, DubDef.BladderRateMultiplier, 1.1f);
				}
				foreach (var hediffStage in HediffDefOf.AlcoholHigh.stages)
				{
					StatUtility.SetStatValueInList(ref hediffStage.statFactors, DubDef.BladderRateMultiplier, 1.2f);
				}
			}
			catch (Exception)
			{
			}

			// The Any checks keep each stat part to a single instance if this runs again.
			if (!StatDefOf.MarketValue.parts.Any(x => x is WaterValueStat))
			{
				StatDefOf.MarketValue.parts.Add(new WaterValueStat());
			}

			if (!StatDefOf.Mass.parts.Any(x => x is WaterMassStat))
			{
				StatDefOf.Mass.parts.Add(new WaterMassStat());
			}
		}

		/// <summary>
		/// Acts only when a mod named Save Our Ship 2 is active. Pipes go on the listed hull and
		/// fitting defs. The two life support defs also get water storage, septic and filtration
		/// comps, each added only if missing, or all three removed when the link is off.
		/// </summary>
		public void SOSLink()
		{
			if (ModLister.HasActiveModWithName("Save Our Ship 2"))
			{
				var sosLink = RenlaLixMod.Settings.sosLink;
				void applytolifesup(ThingDef lifesup)
				{
					if (sosLink)
					{
						var comp2 = lifesup.comps.OfType<CompProperties_WaterStorage>().FirstOrDefault();
						if (comp2 == null)
						{
							comp2 = new CompProperties_WaterStorage
							{
								WaterStorageCap = 1000,
								Tickrate = 5,
								Auto = true,
								AutoGenRate = 1,
							};
							lifesup.comps.Add(comp2);
						}
						var comp3 = lifesup.comps.OfType<CompProperties_SepticTank>().FirstOrDefault();
						if (comp3 == null)
						{
							comp3 = new CompProperties_SepticTank
							{
								TreatedPerDay = 1000,
								capacity = 1000,
								priority = 2
							};
							lifesup.comps.Add(comp3);
						}
						var comp4 = lifesup.comps.OfType<CompProperties_WaterFiltration>().FirstOrDefault();
						if (comp4 == null)
						{
							comp4 = new CompProperties_WaterFiltration();
							lifesup.comps.Add(comp4);
						}
					}
					else
					{
						lifesup.comps.RemoveAll(x => x is CompProperties_WaterStorage);
						lifesup.comps.RemoveAll(x => x is CompProperties_SepticTank);
						lifesup.comps.RemoveAll(x => x is CompProperties_WaterFiltration);
					}
				}

				GivePipe(sosLink, ThingDef.Named("Ship_LifeSupport"));
				GivePipe(sosLink, ThingDef.Named("Ship_LifeSupport_Small"));
				GivePipe(sosLink, ThingDef.Named("Ship_Beam"));
				GivePipe(sosLink, ThingDef.Named("Ship_Beam_Unpowered"));
				GivePipe(sosLink, ThingDef.Named("ShipInside_PassiveVent"));
				GivePipe(sosLink, ThingDef.Named("ShipAirlock"));
				GivePipe(sosLink, ThingDef.Named("ShipInside_SolarGenerator"));
				GivePipe(sosLink, ThingDef.Named("ShipInside_PassiveCooler"));

				GivePipe(sosLink, ThingDef.Named("ShipAirlockArchotech"));
				GivePipe(sosLink, ThingDef.Named("Ship_BeamArchotech_Unpowered"));
				GivePipe(sosLink, ThingDef.Named("Ship_BeamArchotech"));

				applytolifesup(ThingDef.Named("Ship_LifeSupport"));
				applytolifesup(ThingDef.Named("Ship_LifeSupport_Small"));
			}
		}
		/// <summary>
		/// The game calls this during def reference resolution, after all defs are loaded. The
		/// shared steps run first, then the optional links that lite mode skips, then the cooler
		/// and sink changes that always run. Lite-mode cleanup runs last and strips CompPipe comps
		/// after everything else has been applied.
		/// </summary>
		public override void ResolveReferences()
        {
			base.ResolveReferences();
			SetupDrinks();
			ToggleFixtureQuality();
			ResolvePollution();
			ResolveSurfaceWater();
			AddStatworkers();

            if (!Settings.LiteMode)
            {
				RimefellerLink();
				SOSLink();

				var rimatomicsLink = RenlaLixMod.Settings.RimatomicsLink;

				// The cooling tower, if loaded, gets a pipe and a water tank of capacity 15000
				// used at rate 10.
				if (DefDatabase<ThingDef>.defsByName.TryGetValue("CoolingTower", out var CoolingTower))
				{
					GivePipe(rimatomicsLink, CoolingTower);
					GiveFuel(rimatomicsLink, CoolingTower, 15000, 10f, "HyWater".Translate());
				}

				var hydroponics = RenlaLixMod.Settings.Hydroponics;

				// Only defs whose thingClass is exactly Building_PlantGrower, not a subclass, and
				// that have a power comp get water. Capacity and rate scale with footprint: a 1x4
				// grower gets capacity 10*1*4 = 40 and rate 0.2*1*4 = 0.8.
				foreach (var building in from x in DefDatabase<ThingDef>.AllDefsListForReading where x.thingClass == typeof(Building_PlantGrower) select x)
				{
					if (building.GetCompProperties<CompProperties_Power>() != null)
					{
						GivePipe(hydroponics, building);
						var fuelCap = 10f * building.size.x * building.size.z;
						var fuelRate = 0.2f * building.size.x * building.size.z;
						GiveFuel(hydroponics, building, fuelCap, fuelRate, "HyWater".Translate());
					}
				}
			}
			// Both comps must exist. The setting then swaps their comp classes between the
			// water-filled versions and CompRefuelable with CompHeatPusherPowered, so turning it
			// off restores those classes.
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("PassiveCooler", out var PassiveCooler))
			{
				var CompProp_Refuelable = PassiveCooler.GetCompProperties<CompProperties_Refuelable>();
				var CompProp_HeatPusher = PassiveCooler.GetCompProperties<CompProperties_HeatPusher>();

				if (CompProp_HeatPusher != null && CompProp_Refuelable != null)
				{
					if (RenlaLixMod.Settings.PassiveWaterCoolers)
					{
						CompProp_Refuelable.compClass = typeof(CompWaterFillable);
						CompProp_HeatPusher.compClass = typeof(CompHeatPusherWatered);
					}
					else
					{
						CompProp_Refuelable.compClass = typeof(CompRefuelable);
						CompProp_HeatPusher.compClass = typeof(CompHeatPusherPowered);
					}
				}
			}

			// The sink def, if present, always gets a pipe, becomes a basin and is moved to the
			// Hygiene build category.
			if (DefDatabase<ThingDef>.defsByName.TryGetValue("SM_Sink", out var sinkDef))
			{
				GivePipe(true, sinkDef);
				sinkDef.thingClass = typeof(Building_basin);
				sinkDef.designationCategory = DefDatabase<DesignationCategoryDef>.GetNamed("Hygiene");
			}

			// Lite mode lays the four fixture research projects out in one row, x from 0 to 3 at y
			// 0. It also removes the towel rail's flick and radiator comps and removes every comp
			// whose class is exactly CompPipe from all ThingDefs.
			if (Settings.LiteMode)
			{
				foreach (var ResearchProjectDef in DefDatabase<ResearchProjectDef>.AllDefsListForReading)
				{
					if (ResearchProjectDef.defName == "ModernFixtures")
					{
						ResearchProjectDef.x = 0;
						ResearchProjectDef.y = 0;
					}
					if (ResearchProjectDef.defName == "HotTubs")
					{
						ResearchProjectDef.x = 1;
						ResearchProjectDef.y = 0;
					}
					if (ResearchProjectDef.defName == "AdvancedShowers")
					{
						ResearchProjectDef.x = 2;
						ResearchProjectDef.y = 0;
					}
					if (ResearchProjectDef.defName == "AdvancedToilets")
					{
						ResearchProjectDef.x = 3;
						ResearchProjectDef.y = 0;
					}
				}
				if (DefDatabase<ThingDef>.defsByName.TryGetValue("RadiatorTowelRail", out var towelRailDef))
				{
					towelRailDef.comps?.RemoveAll(x => x.compClass == typeof(CompFlickable));
					towelRailDef.comps?.RemoveAll(x => x.compClass == typeof(CompRadiator));
				}
				foreach (var thingDef in DefDatabase<ThingDef>.AllDefsListForReading)
				{
					thingDef.comps?.RemoveAll(x => x.compClass == typeof(CompPipe));
				}
			}
		}
	}
	/// <summary>
	/// Marks a def as a drink; Drinks is the shared set that SetupDrinks fills. water defaults to 1
	/// when the XML omits it.
	/// </summary>
	public class WaterExt : DefModExtension
	{
		public static HashSet<ThingDef> Drinks = new HashSet<ThingDef>();
		public bool UseForWashing;
		public bool SeekForThirst;
		public float water = 1f;
	}
	/// <summary>
	/// Carries no data; only its presence on a def can matter.
	/// </summary>
	public class BuildWaterExt : DefModExtension
    {

    }
}
