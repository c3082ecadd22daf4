/*
 * Tests water storage and the buildings that draw on it: towers, fire and irrigation sprinklers,
 * the sprinkler radius gizmos, a passive cooler fed through def extensions, pool filling, and the
 * stat parts for stored water. T builds a new map only when z is the default 5. Calling it with
 * another z adds a second tower to the same map, so the first call must come first. Go ticks until
 * the thing's 60-tick hash interval, which makes its periodic work run once per call.
 */
using System.Linq;
using System.Reflection;
using RenlaLix;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
	public class WaterTests
	{
		static Map m;

		static CompWaterStorage T(float w, int z = 5)
		{
			if (z == 5) m = Boot.NewMap();
			var t = Boot.Spawn<Building>("WaterTower", m, 5, z).GetComp<CompWaterStorage>();
			// Replaces the comp props so the capacity is 1000 whatever the def says.
			t.props = new CompProperties_WaterStorage { WaterStorageCap = 1000 };
			t.WaterStorage = w;
			return t;
		}

		static void Go(Thing t)
		{
			do Boot.Tick(1); while (!t.IsHashIntervalTick(60));
		}

		[Fact]
		public void Tower()
		{
			var t = Boot.Spawn<Building>("WaterTower", Boot.NewMap(), 5, 5);
			var w = t.GetComp<CompWaterStorage>();
			Boot.Tick(250);
			// After 250 ticks the tower holds 5. Starting at 998, it is capped at 1000, and a
			// reload keeps both the amount and the contamination.
			Assert.Equal(5, w.WaterStorage);
			w.WaterStorage = 998;
			w.WaterQuality = ContaminationLevel.Contaminated;
			Boot.Tick(250);
			var n = (Building)ThingMaker.MakeThing(t.def);
			Scribe.LoadFromString(n, Scribe.SaveToString(t));
			w = n.GetComp<CompWaterStorage>();
			Assert.Equal(1000, w.WaterStorage);
			Assert.Equal(ContaminationLevel.Contaminated, w.WaterQuality);
		}

		[Fact]
		public void FireSprinkler()
		{
			var t = T(1000);
			var s = Boot.Spawn<Building>("FireSprinkler", m, 7, 5);
			var c = s.GetComp<CompSprinkler>();
			var f = Boot.Spawn<Fire>("Fire", m, 9, 5);
			m.roofed.Add(s.Position);
			m.room.Temperature = 70;
			Go(s);
			Assert.Equal(90, f.HitPoints);
			// One spray uses 0.05 per cell within radius 6.9 and costs the fire 10 HP. It also
			// cools the room, throws motes and adds nothing to the irrigation grid.
			Assert.Equal(1000 - 0.05f * GenRadial.NumCellsInRadius(6.9f), t.WaterStorage, 3);
			Assert.True(m.room.Temperature < 70);
			Assert.Contains(m.listerThings.AllThings, x => x is MoteThrown);
			Assert.Equal(0, DubUtils.Hygiene(m).IrrigationGrid.Grid.Sum());
			Boot.Tick(1);
			// The private spray sound field is read by reflection to check it is set after
			// spraying.
			Assert.NotNull(typeof(CompSprinkler).GetField("spraySustainer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c));
			var u = T(0, 3);
			// Two towers holding half the usage each are both drained to zero, so usage is split
			// across towers.
			t.WaterStorage = u.WaterStorage = c.usage / 2;
			Go(s);
			Assert.Equal(0, t.WaterStorage + u.WaterStorage, 3);
			t.WaterStorage = u.WaterStorage = c.usage / 2 - 0.01f;
			Go(s);
			t.WaterStorage = 1000;
			s.GetComp<CompFlickable>().SwitchIsOn = false;
			Go(s);
			s.GetComp<CompFlickable>().SwitchIsOn = true;
			f.Position = new IntVec3(20, 0, 5);
			Go(s);
			// Over the next four intervals the fire loses only another 10 HP. The refilled tower
			// stays at 1000, so the switched-off interval and the out-of-range interval draw no
			// water.
			Assert.Equal(80, f.HitPoints);
			Assert.Equal(1000, t.WaterStorage);
			Assert.False(c.IsSpraying);
		}

		[Fact]
		public void Irrigation()
		{
			var t = T(1000);
			var s = Boot.Spawn<Building>("IrrigationSprinkler", m, 7, 5);
			var g = DubUtils.Hygiene(m).IrrigationGrid;
			IntVec3 a = new IntVec3(8, 0, 5), b = new IntVec3(7, 0, 6);
			m.terrainGrid[b] = TerrainDefOf.WaterDeep;
			g.SetAt(a, 99);
			Go(s);
			// Irrigation caps the cell at 100, puts 3 one cell further out and skips deep water.
			Assert.Equal(100, g.ValueAtFloat(a));
			Assert.Equal(3, g.ValueAtFloat(new IntVec3(9, 0, 5)));
			Assert.Equal(0, g.ValueAtFloat(b));
			System.Array.Fill(g.Grid, 100);
			g.Grid[m.cellIndices.CellToIndex(b)] = 0;
			t.WaterStorage = 1000;
			// When every land cell is already at 100, the sprinkler draws no water.
			Go(s);
			Assert.Equal(1000, t.WaterStorage);
		}

		[Fact]
		public void Radius()
		{
			var s = Boot.Spawn<Building>("FireSprinkler", Boot.NewMap(), 7, 5);
			var g = s.GetGizmos().OfType<Command_Action>().ToList();
			var c = s.GetComp<CompSprinkler>();
			for (var i = 0; i < 6; i++) g[0].action();
			// Six presses of the first gizmo stop at 1.9 and one press of the second adds 1. Five
			// more stop at 6.9, so the radius is clamped to that range, and a reload keeps 2.9.
			Assert.Equal(1.9f, c.radius, 3);
			g[1].action();
			var n = (Building)ThingMaker.MakeThing(s.def);
			Scribe.LoadFromString(n, Scribe.SaveToString(s));
			Assert.Equal(2.9f, n.GetComp<CompSprinkler>().radius, 3);
			for (var i = 0; i < 5; i++) g[1].action();
			Assert.Equal(6.9f, c.radius, 3);
		}

		[Fact]
		public void Cooler()
		{
			// Registers a temporary cooler def, with refuel capacity 50 and a heat pusher of -100,
			// so the first DefExtensions can rewrite it in ResolveReferences.
			var d = new ThingDef { defName = "PassiveCooler", thingClass = typeof(Building), comps = { new CompProperties_Refuelable { fuelCapacity = 50 }, new CompProperties_HeatPusher { heatPerSecond = -100 } } };
			DefDatabase<ThingDef>.Add(d);
			var x = DefDatabase<DefExtensions>.AllDefs.First();
			x.ResolveReferences();
			var t = T(1000);
			var b = Boot.Spawn<Building>("PassiveCooler", m, 7, 5);
			m.roofed.Add(b.Position);
			Go(b);
			// Without a pipe on its cell the cooler does nothing. With a sewage pipe there it
			// fills its 50 fuel from the tower, 1000 - 50 = 950, and cools the room by one degree.
			Assert.Equal(21, m.room.Temperature);
			Boot.Spawn<Building>("SewagePipe", m, 7, 5);
			Go(b);
			Assert.Equal(50, b.GetComp<CompRefuelable>().Fuel);
			Assert.Equal(950, t.WaterStorage);
			Assert.Equal(20, m.room.Temperature);
			// With the setting off, resolving again leaves a fresh cooler with the def's own
			// refuelable and powered heat pusher comps. The temporary def is then removed from
			// both database tables.
			RenlaLixMod.Settings.PassiveWaterCoolers = false;
			x.ResolveReferences();
			b = Boot.Spawn<Building>("PassiveCooler", m, 9, 9);
			RenlaLixMod.Settings.PassiveWaterCoolers = true;
			DefDatabase<ThingDef>.defsList.Remove(d);
			DefDatabase<ThingDef>.defsByName.Remove(d.defName);
			Assert.IsType<CompRefuelable>(b.comps[0]);
			Assert.IsType<CompHeatPusherPowered>(b.comps[1]);
		}

		[Fact]
		public void Pool()
		{
			var t = T(1000);
			var p = Boot.Spawn<Building_FillableThing>("SwimmingPool", m, 8, 6);
			// The pool only reports Working after one interval has moved 500 water from the tower
			// into it.
			Assert.False(p.Working().Accepted);
			Go(p);
			Assert.True(p.Working().Accepted);
			Assert.Equal(500, p.GetComp<CompWaterFillable>().Fuel);
			Assert.Equal(500, t.WaterStorage);
		}

		[Fact]
		public void Stats()
		{
			var t = T(200).parent;
			var p = Boot.Spawn<Building>("SewagePipe", m, 9, 9);
			foreach (var s in new[] { StatDefOf.Mass, StatDefOf.MarketValue })
			{
				// 200 stored water adds 200 to Mass and 2 to MarketValue. Exactly one stat part
				// explains this, and every part returns null for a pipe.
				Assert.Equal(s.defaultBaseValue + (s == StatDefOf.Mass ? 200 : 2), t.GetStatValue(s), 3);
				Assert.Equal(s.defaultBaseValue, p.GetStatValue(s));
				Assert.Single(s.parts, x => x.ExplanationPart(StatRequest.For(t)) == "Water: +" + (s == StatDefOf.Mass ? 200 : 2));
				Assert.All(s.parts, x => Assert.Null(x.ExplanationPart(StatRequest.For(p))));
			}
		}
	}
}
