/*
 * Tests the plumbing side of the mod: pipe networks, septic tanks, outlets, the treatment plant,
 * the plumbing removal designators, the sewage grid and two incidents. The sewage grid lives in
 * the map's hygiene component, and G fetches it. Tanks, outlets and destroyed buildings all move
 * sewage into that grid. The helpers spawn pipe runs, round-trip comps through save/load and pick
 * gizmos, designators, incident workers and windows out of the running game.
 */
using System.Linq;
using RenlaLix;
using RimWorld;
using Verse;
using Xunit;

namespace Tests
{
	public class SewageTests
	{
		static IntVec3 V(int x, int z) => new IntVec3(x, 0, z);
		static GridLayer G(Map m) => DubUtils.Hygiene(m).SewageGrid;
		static ThingWithComps S(string d, Map m, int x, int z, Rot4 r = default) => Boot.Spawn<ThingWithComps>(d, m, x, z, r);
		/// <summary>
		/// Spawns pipes from x=a to x=b inclusive along row z; a=5, b=9 gives five pipes.
		/// </summary>
		static Building_Pipe[] P(string d, Map m, int a, int b, int z) => Enumerable.Range(a, b - a + 1).Select(x => Boot.Spawn<Building_Pipe>(d, m, x, z)).ToArray();
		/// <summary>
		/// Appends a flickable comp that is switched off, so the building reads as off.
		/// </summary>
		static void Off(ThingWithComps t) => t.comps.Add(new CompFlickable { parent = t, switchOnInt = false });
		static T Des<T>() => DefDatabase<DesignationCategoryDef>.GetNamed("Hygiene").resolvedDesignators.OfType<T>().First();
		static IncidentWorker W(string d) => DefDatabase<IncidentDef>.GetNamed(d).Worker;
		static void Wall(Map m, int x, int z) => GenSpawn.Spawn(ThingMaker.MakeThing(new ThingDef { fillPercent = 1, passability = Traversability.Impassable, thingClass = typeof(Building) }), V(x, z), m);

		static T Re<T>(ThingWithComps t) where T : ThingComp
		{
			var n = (ThingWithComps)ThingMaker.MakeThing(t.def);
			Scribe.LoadFromString(n, Scribe.SaveToString(t));
			return n.GetComp<T>();
		}

		static T Gz<T>(Thing t) => t.GetGizmos().OfType<T>().First();

		static void God(Thing t)
		{
			DebugSettings.godMode = true;
			// Presses the first action gizmo with godMode on, then resets godMode so other tests
			// are not affected.
			Gz<Command_Action>(t).ProcessInput(null);
			DebugSettings.godMode = false;
		}

		static T Win<T>()
		{
			var w = Find.WindowStack.Windows.OfType<T>().Last();
			// Clears the window stack so later lookups cannot pick up a stale window.
			Find.WindowStack.Windows.Clear();
			return w;
		}

		[Fact]
		public void Nets()
		{
			var m = Boot.NewMap();
			var a = P("SewagePipe", m, 5, 9, 5);
			var t = S("SepticTank", m, 10, 5);
			S("AirPipe", m, 7, 6);
			S("AirPipe", m, 7, 5);
			var h = DubUtils.Hygiene(m).PipeNets;
			Assert.Single(t.GetComp<CompPipe>().pipeNet.Sewers);
			// The sewage net holds the five pipes plus the tank, six in all. The two air pipes
			// form their own net, even where one shares a cell with a sewage pipe.
			Assert.Equal(new[] { 6, 2 }, h.Select(x => x.Pipes.Count));
			a[2].Destroy();
			// Destroying the pipe at x=7 splits the sewage net into x=5..6 (2) and x=8..9 plus the
			// tank (3), and the air net of 2 stays whole.
			Assert.Equal(new[] { 2, 2, 3 }, h.Select(x => x.Pipes.Count));
			Assert.Equal(3, a[4].pipe.pipeNet.Pipes.Count);
		}

		[Fact]
		public void Tank()
		{
			var m = Boot.NewMap();
			var t = S("SepticTank", m, 20, 20);
			var u = S("SepticTank", m, 25, 20);
			var c = t.GetComp<CompSepticTank>();
			Off(t);
			God(t);
			Boot.Tick(1);
			// The god gizmo leaves the switched-off tank full at 10000 and marked Blocked.
			Assert.Equal((true, 10000f), (c.Blocked, c.sewageBuffer));
			t.GetComp<CompFlickable>().switchOnInt = true;
			ModOption.SewageProcRate.Val = 2;
			Boot.Tick(2);
			ModOption.SewageProcRate.Val = 1;
			Assert.False(c.Blocked);
			// At 1500 a day over a 60000-tick day, a rate of 2 treats 0.05 a tick, so two ticks
			// take 10000 down to 9999.9.
			Assert.Equal(9999.9, c.sewageBuffer, 2);
			Assert.EndsWith("off.", t.GetInspectString());
			Gz<Command_Toggle>(t).ProcessInput(null);
			Assert.True(c.AllowDrain);
			var g = Gz<Command_SetTargetDrainLevel>(t);
			// Merging u's drain gizmo into t's makes the slider value 30 apply to u as 0.3.
			g.InheritInteractionsFrom(Gz<Command_SetTargetDrainLevel>(u));
			g.ProcessInput(null);
			Win<Dialog_Slider>().confirmAction(30);
			Assert.Equal(0.3f, u.GetComp<CompSepticTank>().PcntToEmpty);
			c.sewageBuffer = 900;
			c.Blocked = true;
			// 900 of the 10000 capacity shows as 9.0%.
			Assert.Equal("Treats 1500 a day. Holds 900.0 (9.0%).\nDrains above 30.0%.", t.GetInspectString());
			var k = Re<CompSepticTank>(t);
			Assert.Equal((0.3f, true, true, 900f), (k.PcntToEmpty, k.AllowDrain, k.Blocked, k.sewageBuffer));
			// Destroying the tank spills its 900 onto the grid at 100 on each occupied cell, which
			// means nine cells.
			t.Destroy();
			Assert.Equal(900f, G(m).Grid.Sum());
			Assert.All(t.OccupiedRect(), x => Assert.Equal(100, G(m).ValueAt(x)));
		}

		[Fact]
		public void Drain()
		{
			var m = Boot.NewMap();
			var c = S("SepticTank", m, 10, 10).GetComp<CompSepticTank>();
			P("SewagePipe", m, 12, 20, 10);
			var q = S("SewageOutlet", m, 20, 10).GetComp<CompSewageOutlet>();
			c.sewageBuffer = 10000;
			Boot.Tick(120);
			// At a threshold of 1, a full tank is not above its level, so nothing reaches the
			// outlet or the ground.
			c.PcntToEmpty = 1;
			c.AllowDrain = true;
			Boot.Tick(60);
			Assert.Equal(0f, q.sewageBuffer + G(m).Grid.Sum());
			c.PcntToEmpty = 0.5f;
			Boot.Tick(120);
			// At 0.5, sewage flows through the pipes to the outlet, which holds 25 and has put 25
			// on the cell north of it.
			Assert.Equal(25f, q.sewageBuffer);
			Assert.Equal(25, G(m).ValueAt(V(20, 11)));
		}

		[Fact]
		public void Outlet()
		{
			var m = Boot.NewMap();
			var o = S("SewageOutlet", m, 20, 20, Rot4.East);
			var q = o.GetComp<CompSewageOutlet>();
			var g = G(m);
			// The east-facing outlet's dump cells hold 61 and 60, and a wall takes the third.
			g.SetAt(V(21, 20), 61);
			g.SetAt(V(21, 21), 60);
			Wall(m, 21, 19);
			q.sewageBuffer = 37.6f;
			Boot.Tick(60);
			// The outlet adds 38 to the lowest cell, 60 + 38 = 98, leaving its buffer at 37.6 - 38
			// = -0.4.
			Assert.Equal(98, g.ValueAt(V(21, 21)));
			Assert.Equal(-0.4f, q.sewageBuffer, 3);
			God(o);
			Assert.Equal(25, g.ValueAt(V(22, 20)));
			// Once every dump cell is at 61, the outlet reports Blocked after the next interval.
			foreach (var x in CompSewageOutlet.GetDumpCellRect(o.Position, o.Rotation)) g.SetAt(x, 61);
			Boot.Tick(60);
			Assert.True(q.Blocked);
		}

		[Fact]
		public void Plant()
		{
			var t = S("SewageTreatment", Boot.NewMap(), 20, 20);
			var c = t.GetComp<CompSewageTreatment>();
			Boot.Tick(100);
			Off(t);
			Boot.Tick(9);
			// After running, then being switched off for 9 ticks, the platform rotation reads 5.
			// Save/load keeps it, and Draw must not throw.
			Assert.Equal(5, c.platformRot, 3);
			Assert.Equal(c.platformRot, Re<CompSewageTreatment>(t).platformRot);
			t.Draw();
		}

		[Fact]
		public void RemovePlumbing()
		{
			var m = Boot.NewMap();
			var s = P("SewagePipe", m, 20, 23, 20);
			var a = P("AirPipe", m, 20, 23, 20);
			// a[1] belongs to another faction and a[3] to the player, while a[2] already carries a
			// deconstruct designation.
			a[1].Faction = new Faction();
			a[3].Faction = Faction.OfPlayer;
			m.designationManager.AddDesignation(new Designation(a[2], DesignationDefOf.Deconstruct));
			var d = Des<Designator_RemovePlumbing>();
			d.ProcessInput(null);
			var f = Win<FloatMenu>();
			Assert.Equal(new[] { "Sewage pipes", "Air pipes" }, f.options.Select(o => o.Label));
			f.options[1].action();
			d.DesignateMultiCell(s.Select(x => x.Position));
			// The air pipes are picked from the menu. Designating over the cells marks a[0] and
			// a[3] after the existing a[2], skips the foreign a[1] and leaves the sewage pipes
			// alone.
			Assert.Equal(new[] { a[2], a[0], a[3] }, m.designationManager.AllDesignations.Select(x => x.target.Thing));
			RenlaLixMod.LiteModeMasterSwitch = true;
			// Lite mode hides the designator.
			Assert.False(d.Visible);
			RenlaLixMod.LiteModeMasterSwitch = false;
		}

		[Fact]
		public void RemoveSewage()
		{
			var m = Boot.NewMap();
			var c = new[] { V(15, 15), V(16, 15), V(17, 15), V(18, 15), V(5, 15) };
			// Of these cells, x=18 has no sewage, x=16 is fogged and x=17 is walled. Only (15,15)
			// ends up designated.
			foreach (var x in c.Where(x => x.x != 18)) G(m).SetAt(x, 1);
			m.fogged.Add(c[1]);
			Wall(m, 17, 15);
			Des<Designator_RemoveSewage>().DesignateMultiCell(c);
			var s = Assert.Single(m.designationManager.AllDesignations);
			Assert.Equal((c[0], DubDef.RemoveSewageDes), (s.target.Cell, s.def));
		}

		[Fact]
		public void Grid()
		{
			var m = Boot.NewMap();
			var g = G(m);
			var c = V(20, 20);
			float[] R(int z) => Enumerable.Range(20, 4).Select(x => g.ValueAtFloat(V(x, z))).ToArray();
			g.AddAt(V(20, 30), -5);
			g.AddAtCapped(V(21, 30), -3, 10);
			g.AddAtCapped(V(22, 30), 30, 10);
			// AddAt goes below zero unchecked. AddAtCapped clamps -3 to 0 and 30 to the cap of 10.
			Assert.Equal(new[] { -5f, 0, 10, 0 }, R(30));
			g.SetAt(c, 50);
			g.AddRadial(c, m, 4, 10);
			// Away from the centre, the radial add falls off linearly, 10*(1 - d/4): 7.5, 5 and
			// 2.5 at distances 1, 2 and 3.
			Assert.Equal(new[] { 50, 7.5f, 5, 2.5f }, R(20));
			g.SetAt(V(25, 25), 150);
			var n = new MapComponent_Hygiene(m);
			Scribe.LoadFromString(n, Scribe.SaveToString(DubUtils.Hygiene(m)));
			Assert.Equal(7.5, n.SewageGrid.ValueAtFloat(V(21, 20)), 2);
			// Reloading keeps fractional values and clamps 150 to 100.
			Assert.Equal(100f, n.SewageGrid.ValueAtFloat(V(25, 25)));
			g.RemoveRadial(c, m, 4, 10);
			Assert.Equal(new[] { 0, 2.5f, 5, 2.5f }, R(20));
		}

		[Fact]
		public void Spill()
		{
			var m = Boot.NewMap();
			var w = W("SewageSpill");
			var p = new IncidentParms { target = m };
			var a = P("SewagePipe", m, 20, 24, 20);
			// Pipes alone do not let a spill fire. With a tank on the network it fires, destroys
			// exactly one of the pipes or the tank, leaves faeces within 5 cells of it and sends
			// one letter.
			Assert.False(w.CanFireNow(p));
			var t = S("SepticTank", m, 26, 20);
			Assert.True(w.CanFireNow(p));
			Assert.True(w.TryExecute(p));
			var x = Assert.Single(a.Append<Thing>(t), y => y.Destroyed);
			var f = Assert.Single(m.listerThings.AllThings, y => y.def == DubDef.FilthFaeces);
			Assert.True(f.Position.DistanceTo(x.Position) < 5);
			Assert.Single(Find.LetterStack.letters);
		}

		[Fact]
		public void Taint()
		{
			var m = Boot.NewMap();
			var w = W("WaterContamination");
			var p = new IncidentParms { target = m };
			var s = S("WaterTower", m, 20, 20).GetComp<CompWaterStorage>();
			// An empty tower, or a filled tower with a water filter nearby, blocks contamination.
			// Once the filter is gone, the incident taints the water, leaves the amount unchanged
			// and sends one letter.
			Assert.False(w.CanFireNow(p));
			s.WaterStorage = 100;
			var f = S("WaterFilter", m, 21, 22);
			Assert.False(w.CanFireNow(p));
			f.Destroy();
			Assert.True(w.TryExecute(p));
			Assert.Equal((ContaminationLevel.Contaminated, 100f), (s.WaterQuality, s.WaterStorage));
			Assert.Single(Find.LetterStack.letters);
		}
	}
}
