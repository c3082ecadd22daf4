/*
 * Checks the def-patching pass that runs when the DefExtensions def is resolved. Each test adds
 * defs or comps, sets mod settings, resolves, and then asserts on the resulting tags, comps, thing
 * classes, stat parts, hediff factors and research positions. WithInputDefs snapshots every thing
 * def with its comp list, and every research project's x, before a test. Afterwards it restores
 * them and sets fixed setting values, so each test starts from the loaded defs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaLix;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
	public class DefExtensionsTests
	{
		private static ThingDef Def(string name, params CompProperties[] comps)
		{
			var def = new ThingDef { defName = name, thingClass = typeof(Building) };
			def.comps.AddRange(comps);
			DefDatabase<ThingDef>.Add(def);
			return def;
		}

		/// <summary>
		/// Runs the pass by resolving the first DefExtensions def in the database.
		/// </summary>
		private static void Resolve() => DefDatabase<DefExtensions>.AllDefs.First().ResolveReferences();

		/// <summary>
		/// Gives null when the def has no refuelable comp, which the expected array below relies on
		/// for Pot.
		/// </summary>
		private static float? Fuel(string name) => ThingDef.Named(name).GetCompProperties<CompProperties_Refuelable>()?.fuelCapacity;
		private static bool Piped(string name) => ThingDef.Named(name).GetCompProperties<CompProperties_Pipe>() != null;

		/// <summary>Runs a pass over input defs, then puts the defs and settings back as they were.</summary>
		private static void WithInputDefs(Action pass)
		{
			Boot.Load();
			var defs = DefDatabase<ThingDef>.defsList.ToList();
			// The comp lists are copied, so comps the pass adds or removes are undone on restore.
			var comps = defs.ToDictionary(d => d, d => d.comps.ToList());
			var research = DefDatabase<ResearchProjectDef>.AllDefs.ToDictionary(d => d, d => d.x);
			try
			{
				pass();
			}
			finally
			{
				// The two settings go back to true and lite mode goes back to off, whatever they
				// were before the pass.
				RenlaLixMod.Settings.QualityComps = RenlaLixMod.Settings.RimefellerLink = true;
				RenlaLixMod.LiteModeMasterSwitch = false;
				// Clearing and re-adding keeps only the defs present before the pass, so defs made
				// by Def inside it are dropped.
				DefDatabase<ThingDef>.defsList.Clear();
				DefDatabase<ThingDef>.defsByName.Clear();
				defs.ForEach(d => { DefDatabase<ThingDef>.Add(d); d.comps = comps[d]; });
				foreach (var pair in research) pair.Key.x = pair.Value;
			}
		}

		[Fact]
		public void LoadPassTagsDrinksLinksModsAndAddsStats()
		{
			WithInputDefs(() =>
			{
				var soda = Def("Soda");
				DefDatabase<ThingCategoryDef>.Add(new ThingCategoryDef { defName = "VG_Sodas", childThingDefs = { soda } });
				Def("Coffee");
				Def("CrudeCracker");
				Def("SynthreadRefiner");
				Def("CoolingTower");
				Def("Grower", new CompProperties_Power()).size = new IntVec2(1, 4);
				Def("Pot");
				ThingDef.Named("Grower").thingClass = ThingDef.Named("Pot").thingClass = typeof(Building_PlantGrower);
				Def("SM_Sink");
				var names = new[] { "Ship_LifeSupport", "Ship_LifeSupport_Small", "Ship_Beam", "Ship_Beam_Unpowered", "ShipInside_PassiveVent", "ShipAirlock", "ShipInside_SolarGenerator", "ShipInside_PassiveCooler", "ShipAirlockArchotech", "Ship_BeamArchotech_Unpowered", "Ship_BeamArchotech" };
				names.ToList().ForEach(n => Def(n));
				// Registers a running mod under that name so the pass sees it, and removes it in
				// finally even if resolving throws.
				var sos = new ModContentPack { Name = "Save Our Ship 2" };
				LoadedModManager.RunningMods.Add(sos);
				var tank = ThingDef.Named("SepticTank");
				tank.comps.Add(new CompProperties { compClass = typeof(CompQuality) });
				soda.comps.Add(new CompProperties_Art());
				RenlaLixMod.Settings.QualityComps = false;
				try
				{
					// Resolving twice checks that a second pass adds nothing more: the Single and
					// count assertions below would fail on duplicate stat parts, factors or comps.
					Resolve();
					Resolve();
				}
				finally
				{
					LoadedModManager.RunningMods.Remove(sos);
				}
				Assert.Contains(soda, WaterExt.Drinks);
				Assert.True(ThingDef.Named("Coffee").HasModExtension<WaterExt>());
				Assert.DoesNotContain(tank.comps, c => c.compClass == typeof(CompQuality));
				Assert.Single(soda.comps);
				Assert.Contains(DefExtensions.ThingPollutionTypes, p => p.def == DubDef.FilthFaeces);
				Assert.Contains(DefExtensions.TerrainPollutionTypes, p => p.def == DubDef.Marsh);
				Assert.Contains(DubDef.Marsh, DefExtensions.TaggedTerrains);
				Assert.Contains(TerrainDefOf.WaterDeep, DefExtensions.TaggedTerrains);
				Assert.Contains(TerrainDefOf.WaterOceanShallow, DefExtensions.TaggedTerrains);
				Assert.Equal(1.1f, HediffDefOf.FoodPoisoning.stages[0].statFactors.Single().value);
				Assert.Equal(1.2f, HediffDefOf.AlcoholHigh.stages[0].statFactors.Single().value);
				Assert.Single(StatDefOf.MarketValue.parts.OfType<WaterValueStat>());
				Assert.Single(StatDefOf.Mass.parts.OfType<WaterMassStat>());
				// Grower, which was given a power comp above, is expected to get a fuel capacity
				// of 40, while Pot gets no refuelable comp at all.
				Assert.Equal(new float?[] { 500f, 100f, 15000f, 40f, null }, new[] { "CrudeCracker", "SynthreadRefiner", "CoolingTower", "Grower", "Pot" }.Select(Fuel));
				Assert.Equal(0.8f, ThingDef.Named("Grower").GetCompProperties<CompProperties_Refuelable>().fuelConsumptionRate, 3);
				Assert.All(names.Append("CrudeCracker").Append("SM_Sink"), n => Assert.True(Piped(n)));
				Assert.False(Piped("Pot"));
				Assert.Equal(3, ThingDef.Named("Ship_LifeSupport").comps.Count(c => c is CompProperties_WaterStorage || c is CompProperties_SepticTank || c is CompProperties_WaterFiltration));
				Assert.Equal(typeof(Building_basin), ThingDef.Named("SM_Sink").thingClass);
				Assert.Equal("Hygiene", ThingDef.Named("SM_Sink").designationCategory.defName);
				// With the link off, a further pass is expected to take CrudeCracker's pipe and
				// fuel comps away again.
				RenlaLixMod.Settings.RimefellerLink = false;
				Resolve();
				Assert.False(Piped("CrudeCracker"));
				Assert.Null(Fuel("CrudeCracker"));
			});
		}

		[Fact]
		public void LiteModeLaysOutResearchAndStripsPipesAndTheRailsSwitch()
		{
			WithInputDefs(() =>
			{
				RenlaLixMod.LiteModeMasterSwitch = true;
				Resolve();
				var research = new[] { "ModernFixtures", "HotTubs", "AdvancedShowers", "AdvancedToilets" };
				// In lite mode the four projects are expected in this order, at x positions 0, 1,
				// 2 and 3.
				Assert.Equal(new float[] { 0, 1, 2, 3 }, research.Select(n => DefDatabase<ResearchProjectDef>.GetNamed(n).x));
				Assert.DoesNotContain(ThingDef.Named("RadiatorTowelRail").comps, c => c.compClass == typeof(CompFlickable) || c.compClass == typeof(CompRadiator));
				Assert.DoesNotContain(DefDatabase<ThingDef>.AllDefs, d => Piped(d.defName));
			});
		}
	}
}
