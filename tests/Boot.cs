/*
 * Shared setup for the tests. It loads the two mod folders found under Root at most once per
 * process and keeps the errors and warnings raised while loading. It then gives each test a new
 * game with one map, on which things can be spawned and ticked. Tests run one at a time because
 * all of this state is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Loads both mods once through the stand-in's loader, and starts a new game on a map.</summary>
	public static class Boot
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
		public static List<string> LoadProblems;
		private static bool loaded;

		public static void Load()
		{
			if (loaded) return;
			// The flag is set before loading, so a load that throws is not tried again by later
			// calls.
			loaded = true;
			LoadedModManager.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "RenlaLixTests" + Guid.NewGuid());
			LoadedModManager.LoadAllActiveMods(Path.Combine(Root, "001_RenlaLix"), Path.Combine(Root, "002_VPELeak"));
			LoadProblems = Log.errors.Concat(Log.warnings).ToList();
		}

		public static Map NewMap(int size = 40)
		{
			Load();
			Current.Game = new Game();
			var map = new Map(size);
			Current.Game.Maps.Add(map);
			Current.ProgramState = ProgramState.Playing;
			return map;
		}

		public static T Spawn<T>(string defName, Map map, int x, int z, Rot4 rot = default) where T : Thing
		{
			return (T)GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named(defName)), new IntVec3(x, 0, z), map, rot);
		}

		public static void Tick(int ticks)
		{
			for (var i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
		}
	}
}
