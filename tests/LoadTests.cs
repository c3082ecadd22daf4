/*
 * Boots the game harness through Boot, builds the RenlaLix and VPELeak mod entry objects, and
 * checks their log lines, add-on flags, def bindings, textures, the settings screen, mod options
 * and the thermostat comp. The tests share static state: RenlaLixMod.Settings,
 * LiteModeMasterSwitch, ModsConfig.activeModsHashSet, the Listing_Standard drawn and clicked lists
 * and the Log buffers. Each test puts back anything it changes in that state, so the order the
 * tests run in does not matter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RenlaLix;
using RimWorld;
using UnityEngine;
using Verse;
using VPELeak;
using Xunit;

namespace Tests
{
	public class LoadTests
	{
		/// <summary>
		/// Finds the running RenlaLix pack by package id; First throws if the pack was not loaded.
		/// </summary>
		private static ModContentPack Pack => LoadedModManager.RunningMods.First(m => m.PackageId == "Zendaza.RenlaLix");

		[Fact]
		public void ModsLogTheirLinesAndReadAddOnFlagsFromActivePackages()
		{
			Boot.Load();
			// The add-on id is added before RenlaLixMod is constructed and removed straight after.
			// Fertilizer_Active still reads true at the assert, so the flag keeps the value read
			// during construction.
			ModsConfig.activeModsHashSet.Add("zendaza.renlalix.fertilizerplus");
			new RenlaLixMod(Pack);
			new VPELeakConfig(LoadedModManager.RunningMods.First(m => m.PackageId == "Modder.VPELeak1"));
			ModsConfig.activeModsHashSet.Remove("zendaza.renlalix.fertilizerplus");
			Assert.Contains("Zendaza.RenlaLix 3.0.2100", Log.messages);
			Assert.Contains("Inherited Project Mod - Modder.VPELeak1", Log.messages);
			Assert.Contains("Leak Mod Loaded - Modder.VPELeak1", Log.messages);
			Assert.True(RenlaLixMod.Fertilizer_Active);
			Assert.False(RenlaLixMod.Thirst_Active);
			// The version line is also written into the settings file on disk, not only to the
			// log.
			Assert.Contains("Zendaza.RenlaLix 3.0.2100", File.ReadAllText(RenlaLixMod.Settings.FilePath));
		}

		[Fact]
		public void BootLoadsCleanlyBindsDefOfsAndFindsTextures()
		{
			var map = Boot.NewMap();
			Assert.Empty(Boot.LoadProblems);
			// GetValue(null) reads each public field as a static, so every field of these three
			// types must be bound after loading.
			foreach (var field in new[] { typeof(DubDef), typeof(ZenreRex), typeof(ModOption) }.SelectMany(t => t.GetFields()))
			{
				Assert.NotNull(field.GetValue(null));
			}
			var sprinkler = Boot.Spawn<ThingWithComps>("FireSprinkler", map, 20, 20);
			// Gathers textures from four sources: the sprinkler's gizmo icons, the Hygiene
			// designators, two cached materials and every ThingDef with graphic data.
			var icons = sprinkler.GetGizmos().OfType<Command>().Where(c => c.icon != null).Select(c => c.icon)
				.Concat(DefDatabase<DesignationCategoryDef>.GetNamed("Hygiene").resolvedDesignators.Select(d => d.icon))
				.Concat(new[] { GraphicsCache.sewageProcFilth, GraphicsCache.sewageProcPlatform.MatSingle }.Select(m => m.mainTexture))
				.Concat(DefDatabase<ThingDef>.AllDefs.Where(d => d.graphicData != null).Select(d => d.graphic.MatSingle.mainTexture));
			Assert.All(icons, Assert.NotNull);
		}

		[Fact]
		public void SettingsScreenDrawsFlipsPicksAndWrites()
		{
			var map = Boot.NewMap();
			var pawn = Boot.Spawn<Pawn>("Human", map, 5, 5);
			pawn.needs.allNeeds.RemoveAll(n => n is Need_Hygiene);
			var mod = new RenlaLixMod(Pack);
			Assert.Equal("RenlaLix", mod.SettingsCategory());
			Listing_Standard.drawn.Clear();
			// Labels put in clicked are reported as clicked while the stub listing draws, and each
			// drawn label is recorded in drawn.
			Listing_Standard.clicked.Add("QualityComps".Translate());
			Listing_Standard.clicked.Add("sewage treatment rate");
			mod.DoSettingsWindowContents(new Rect());
			Assert.Equal(8, Listing_Standard.drawn.Count);
			Assert.Contains("sewage treatment rate: normal", Listing_Standard.drawn);
			// One draw pass with the QualityComps label clicked turns the setting off. The sewage
			// rate row opens a float menu, and choosing options[2] sets the rate value to 2.
			Assert.False(RenlaLixMod.Settings.QualityComps);
			((FloatMenu)Find.WindowStack.Windows.Last()).options[2].action();
			mod.WriteSettings();
			Assert.Equal(2f, ModOption.SewageProcRate.Val);
			// The hygiene need removed at the start is back after WriteSettings, so writing
			// settings restores needs on spawned pawns.
			Assert.NotNull(pawn.needs.TryGetNeed<Need_Hygiene>());
			// A new mod instance reloads the settings file, which shows the flipped flag and the
			// stored option index were saved.
			new RenlaLixMod(Pack);
			Assert.False(RenlaLixMod.Settings.QualityComps);
			Assert.Equal(2, RenlaLixMod.Settings.ModOptionDefValues["SewageProcRate"]);
			// Restores the defaults and writes them so later tests start from a clean settings
			// file.
			RenlaLixMod.Settings.QualityComps = true;
			RenlaLixMod.Settings.ModOptionDefValues.Clear();
			mod.WriteSettings();
			// In lite mode the settings screen must draw without logging errors and must leave out
			// the sewage rate row.
			RenlaLixMod.LiteModeMasterSwitch = true;
			Listing_Standard.drawn.Clear();
			Log.errors.Clear();
			mod.DoSettingsWindowContents(new Rect());
			RenlaLixMod.LiteModeMasterSwitch = false;
			Assert.Empty(Log.errors);
			Assert.DoesNotContain(Listing_Standard.drawn, d => d.StartsWith("sewage treatment rate"));
		}

		[Fact]
		public void ModOptionsStoreDefaultsAndSkipAbsentPacks()
		{
			Boot.Load();
			// An option with two choices, index 1 as its default, tied to the Thirst add-on pack,
			// which is inactive here.
			var option = new GarrerenModOptions { defName = "TestOption", defaultSetting = 1, AddonPack = "Thirst", options = new List<GarrerenModOption> { new GarrerenModOption { value = 3f }, new GarrerenModOption { value = 7f } } };
			RenlaLixMod.LiteModeMasterSwitch = true;
			Assert.Equal(1, option.selection);
			// In lite mode the default index 1 resolves to options[1].value, 7, and nothing is
			// stored for the option.
			option.ResolveSetting();
			Assert.Equal(7f, option.Val);
			Assert.False(RenlaLixMod.Settings.ModOptionDefValues.ContainsKey("TestOption"));
			RenlaLixMod.LiteModeMasterSwitch = false;
			Assert.Equal(1, option.selection);
			// A stored index 0 takes over on the next ResolveSetting and picks options[0].value,
			// 3. The entry is removed afterwards.
			RenlaLixMod.Settings.ModOptionDefValues["TestOption"] = 0;
			option.ResolveSetting();
			Assert.Equal(3f, option.Val);
			RenlaLixMod.Settings.ModOptionDefValues.Remove("TestOption");
		}

		[Fact]
		public void ThermostatStepsWithinItsRangeAndSaves()
		{
			var map = Boot.NewMap();
			var thermostat = Boot.Spawn<ThingWithComps>("Thermostat", map, 5, 5);
			var comp = thermostat.GetComp<CompThermostat>();
			Assert.Equal(20f, comp.targetTemperature);
			// gizmos[1] raises the target and gizmos[0] lowers it. After these runs of presses the
			// value rests at the range ends, 50 and -50.
			var gizmos = comp.CompGetGizmosExtra().Cast<Command>().ToList();
			for (var i = 0; i < 40; i++) gizmos[1].ProcessInput(null);
			Assert.Equal(50f, comp.targetTemperature);
			for (var i = 0; i < 101; i++) gizmos[0].ProcessInput(null);
			Assert.Equal(-50f, comp.targetTemperature);
			var copy = (ThingWithComps)ThingMaker.MakeThing(thermostat.def);
			// A save/load round trip into a fresh thing of the same def must keep the target
			// temperature.
			Scribe.LoadFromString(copy, Scribe.SaveToString(thermostat));
			Assert.Equal(-50f, copy.GetComp<CompThermostat>().targetTemperature);
		}
	}
}
