using System.Linq;
using RenlaLix;
using Verse;
using VPELeak;
using Xunit;

namespace Tests
{
	public class LoadTests
	{
		[Fact]
		public void ModsLogTheirLinesAndReadAddOnFlagsFromActivePackages()
		{
			Boot.Load();
			var pack = LoadedModManager.RunningMods.First(m => m.PackageId == "Zendaza.RenlaLix");
			ModsConfig.activeModsHashSet.Add("zendaza.renlalix.fertilizerplus");
			new RenlaLixMod(pack);
			new VPELeakConfig(LoadedModManager.RunningMods.First(m => m.PackageId == "Modder.VPELeak1"));
			ModsConfig.activeModsHashSet.Remove("zendaza.renlalix.fertilizerplus");
			Assert.Contains("Zendaza.RenlaLix 3.0.2100", Log.messages);
			Assert.Contains("Inherited Project Mod - Modder.VPELeak1", Log.messages);
			Assert.True(RenlaLixMod.Fertilizer_Active);
			Assert.False(RenlaLixMod.Thirst_Active);
		}
	}
}
