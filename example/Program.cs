// The start: does the game's part only. Loads both mods through the stand-in's loader, starts a game with
// one map and one colonist, builds from the mods' defs, runs one in-game day and prints what happened.
using System;
using System.IO;
using System.Linq;
using RenlaLix;
using RimWorld;
using Verse;

// The folder four levels above the build output is taken to hold both mod folders.
var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
// Must run before any ThingDef.Named call, which reads the def database this fills.
LoadedModManager.LoadAllActiveMods(Path.Combine(root, "001_RenlaLix"), Path.Combine(root, "002_VPELeak"));

Current.Game = new Game();
var map = new Map(60);
Current.Game.Maps.Add(map);
Current.ProgramState = ProgramState.Playing;
// Roofs a 40 by 40 square from (10,10), which covers every building placed below.
foreach (var c in new CellRect(10, 10, 40, 40).Cells) map.roofed.Add(c);

Thing Build(string defName, int x, int z, Rot4 rot = default) => GenSpawn.Spawn(ThingMaker.MakeThing(ThingDef.Named(defName)), new IntVec3(x, 0, z), map, rot);

var colonist = (Pawn)Build("Human", 30, 30);
colonist.Faction = Faction.OfPlayer;
var tower = (ThingWithComps)Build("WaterTower", 20, 20);
tower.GetComp<CompWaterStorage>().WaterStorage = 500f;
// The twenty pipes are cardinally adjacent, so the net rebuild puts them all in one net.
for (var x = 21; x <= 40; x++) Build("SewagePipe", x, 20);
var tank = (ThingWithComps)Build("SepticTank", 25, 22);
var septic = tank.GetComp<CompSepticTank>();
septic.philcollins();
septic.SetAllow(true);
septic.SetPcntToEmpty(0.2f);
var outlet = Build("SewageOutlet", 40, 21, Rot4.North);
var sprinkler = Build("IrrigationSprinkler", 30, 21);
var pool = Build("SwimmingPool", 35, 22);

// One day of single ticks; nets and 60-tick checks act on every sixtieth tick.
for (var i = 0; i < GenDate.TicksPerDay; i++) Find.TickManager.DoSingleTick();

Console.WriteLine("== Log");
Log.messages.ForEach(m => Console.WriteLine(m));
Log.warnings.ForEach(m => Console.WriteLine("Warning: " + m));
Log.errors.ForEach(m => Console.WriteLine("Error: " + m));
var hygiene = DubUtils.Hygiene(map);
// Cells within the sprinkler's radius that lie on the map; the query runs again for each count
// below.
var cells = GenRadial.RadialCellsAround(sprinkler.Position, ((ThingWithComps)sprinkler).GetComp<CompSprinkler>().radius).Where(c => c.InBounds(map));
foreach (var thing in new[] { tank, outlet, tower, sprinkler, pool })
{
	Console.WriteLine($"== {thing.Label}");
	// Outlet: buffer and total sewage on the map; tower: water held; sprinkler: irrigated cells
	// near it; anything else: its inspect string.
	Console.WriteLine(thing == outlet ? $"Buffer {((ThingWithComps)outlet).GetComp<CompSewageOutlet>().sewageBuffer:0.#}; sewage on the map {hygiene.SewageGrid.Grid.Sum():0.#}"
		: thing == tower ? $"Water held {tower.GetComp<CompWaterStorage>().WaterStorage:0.#}"
		: thing == sprinkler ? $"Irrigation on {cells.Count(c => hygiene.IrrigationGrid.ValueAtFloat(c) > 0f)} of {cells.Count()} cells around it"
		: thing.GetInspectString());
}
