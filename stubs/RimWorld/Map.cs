// Stand-in for RimWorld's map, cells, rooms, temperature and game clock (Assembly-CSharp): one room a map,
// roofs and fog as cell sets, a tick that runs spawned things, pawns and map components.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
	/// <summary>
	/// Models a map with value types for cells, rotations and rectangles, cell queries read from
	/// the map's sets and terrain dictionary, a single Room for every cell, and a game clock that
	/// ticks each map's things and components.
	/// </summary>
	public struct IntVec2
	{
		public int x, z;
		public IntVec2(int x, int z) { this.x = x; this.z = z; }
	}

	public struct IntVec3 : IEquatable<IntVec3>
	{
		public int x, y, z;
		public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
		public bool IsValid => y >= 0;
		public float LengthHorizontal => (float)Math.Sqrt(x * x + z * z);
		public float DistanceTo(IntVec3 other) => (this - other).LengthHorizontal;
		public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
		public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
		public bool Equals(IntVec3 other) => this == other;
		public override bool Equals(object obj) => obj is IntVec3 other && this == other;
		public override int GetHashCode() => (x * 397 + y) * 397 + z;
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public struct Rot4
	{
		public byte rotInt;
		public static Rot4 North => new Rot4 { rotInt = 0 };
		public static Rot4 East => new Rot4 { rotInt = 1 };
		public static Rot4 South => new Rot4 { rotInt = 2 };
		public static Rot4 West => new Rot4 { rotInt = 3 };
		public bool IsHorizontal => rotInt % 2 == 1;
		public IntVec3 FacingCell => GenAdj.CardinalDirections[rotInt];
		public static bool operator ==(Rot4 a, Rot4 b) => a.rotInt == b.rotInt;
		public static bool operator !=(Rot4 a, Rot4 b) => a.rotInt != b.rotInt;
		public override bool Equals(object obj) => obj is Rot4 other && this == other;
		public override int GetHashCode() => rotInt;
	}

	public struct CellRect : IEnumerable<IntVec3>
	{
		public int minX, minZ, Width, Height;
		public CellRect(int minX, int minZ, int width, int height) { this.minX = minX; this.minZ = minZ; Width = width; Height = height; }
		public int maxX => minX + Width - 1;
		public int maxZ => minZ + Height - 1;
		public int Area => Width * Height;
		public bool Contains(IntVec3 c) => c.x >= minX && c.x <= maxX && c.z >= minZ && c.z <= maxZ;
		public CellRect ContractedBy(int d) => new CellRect(minX + d, minZ + d, Width - 2 * d, Height - 2 * d);
		public CellRect ExpandedBy(int d) => ContractedBy(-d);
		public IEnumerator<IntVec3> GetEnumerator() => Cells.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public IEnumerable<IntVec3> Cells
		{
			get
			{
				for (var z = minZ; z <= maxZ; z++)
					for (var x = minX; x <= maxX; x++)
						yield return new IntVec3(x, 0, z);
			}
		}
	}

	public class CellIndices
	{
		public int mapSizeX, mapSizeZ;
		public int NumGridCells => mapSizeX * mapSizeZ;
		public int CellToIndex(IntVec3 c) => c.z * mapSizeX + c.x;
		public IntVec3 IndexToCell(int i) => new IntVec3(i % mapSizeX, 0, i / mapSizeX);
	}

	public static class GenAdj
	{
		public static readonly IntVec3[] CardinalDirections = { new IntVec3(0, 0, 1), new IntVec3(1, 0, 0), new IntVec3(0, 0, -1), new IntVec3(-1, 0, 0) };

		public static CellRect OccupiedRect(this Thing t)
		{
			var size = t.Rotation.IsHorizontal ? new IntVec2(t.def.size.z, t.def.size.x) : t.def.size;
			return new CellRect(t.Position.x - (size.x - 1) / 2, t.Position.z - (size.z - 1) / 2, size.x, size.z);
		}
	}

	public static class GenRadial
	{
		public static readonly IntVec3[] RadialPattern = Enumerable.Range(-30, 61).SelectMany(x => Enumerable.Range(-30, 61).Select(z => new IntVec3(x, 0, z)))
			.OrderBy(c => c.LengthHorizontal).ToArray();
		public static int NumCellsInRadius(float radius) => RadialPattern.Count(c => c.LengthHorizontal <= radius);
		public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius) => RadialPattern.Take(NumCellsInRadius(radius)).Select(c => c + center);
	}

	public static class GenSight
	{
		/// <summary>
		/// RimWorld traces the cells between the two ends and stops at blocking buildings, but this
		/// stub only checks that both ends lie on the map.
		/// </summary>
		public static bool LineOfSight(IntVec3 start, IntVec3 end, Map map) => start.InBounds(map) && end.InBounds(map);
	}

	public enum RegionType { Set_All }
	public enum MapMeshFlag { None, Things, Terrain }

	public class Room
	{
		public float Temperature = 21f;
		public int CellCount = 100;
		public bool TouchesMapEdge;
		public void Notify_TerrainChanged() { }
	}

	public static class GridsUtility
	{
		public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
		public static bool Fogged(this IntVec3 c, Map map) => map.fogged.Contains(c);
		public static bool InNoBuildEdgeArea(this IntVec3 c, Map map) => c.x < 10 || c.z < 10 || c.x >= map.Size.x - 10 || c.z >= map.Size.z - 10;
		public static bool UsesOutdoorTemperature(this IntVec3 c, Map map) => !map.roofed.Contains(c);
		public static bool ShouldSpawnMotesAt(this IntVec3 c, Map map) => c.InBounds(map);
		/// <summary>
		/// Every cell here gives the map's one room, including unroofed and walled cells, while
		/// RimWorld gives the room of the cell's region, which can differ between cells or be null.
		/// </summary>
		public static Room GetRoom(this IntVec3 c, Map map) => map.room;
		public static Room GetRoom(this Thing t, RegionType allowedRegionTypes = RegionType.Set_All) => t.Map.room;
		public static TerrainDef GetTerrain(this IntVec3 c, Map map) => map.terrainGrid.TryGetValue(c, out var t) ? t : map.defaultTerrain;
		public static Building GetEdifice(this IntVec3 c, Map map) => map.thingGrid.ThingsAt(c).OfType<Building>().FirstOrDefault(b => b.def.altitudeLayer != AltitudeLayer.Conduits);
		public static Thing GetFirstThing(this IntVec3 c, Map map, ThingDef def) => map.thingGrid.ThingsAt(c).FirstOrDefault(t => t.def == def);
		public static T GetFirstThing<T>(this IntVec3 c, Map map) where T : Thing => map.thingGrid.ThingsAt(c).OfType<T>().FirstOrDefault();
		public static bool ContainsStaticFire(this IntVec3 c, Map map) => map.thingGrid.ThingsAt(c).Any(t => t is Fire);
	}

	public class ThingGrid
	{
		public Map map;
		public IEnumerable<Thing> ThingsAt(IntVec3 c) => map.listerThings.AllThings.Where(t => t.OccupiedRect().Contains(c)).ToList();
	}

	public class ListerThings { public List<Thing> AllThings = new List<Thing>(); }
	public class MapPawns { public Map map; public List<Pawn> AllPawns => map.listerThings.AllThings.OfType<Pawn>().ToList(); }
	public class WeatherManager { public WeatherDef curWeather = new WeatherDef(); }
	public class MoteCounter { public bool SaturatedLowPriority => false; }

	public class Section
	{
		/// <summary>
		/// Each call returns a new layer whose Regenerate does nothing, and MapMeshDirty ignores
		/// its cell, so no mesh is ever rebuilt here as it is in RimWorld.
		/// </summary>
		public SectionLayer GetLayer(Type type) => new SectionLayer();
	}

	public class SectionLayer { public void Regenerate() { } }

	public class MapDrawer
	{
		public Section[,] sections;
		public IntVec2 SectionCount;
		public IntVec2 SectionCoordsAt(IntVec3 c) => new IntVec2(c.x / 17, c.z / 17);
		public void MapMeshDirty(IntVec3 c, MapMeshFlag flag) { }
	}

	public class Map
	{
		public IntVec3 Size;
		public CellIndices cellIndices;
		public MapDrawer mapDrawer = new MapDrawer();
		public ListerThings listerThings = new ListerThings();
		public ThingGrid thingGrid = new ThingGrid();
		public MapPawns mapPawns = new MapPawns();
		public DesignationManager designationManager = new DesignationManager();
		public WeatherManager weatherManager = new WeatherManager();
		public MoteCounter moteCounter = new MoteCounter();
		public Room room = new Room();
		public float outdoorTemperature = 15f;
		public HashSet<IntVec3> roofed = new HashSet<IntVec3>(), fogged = new HashSet<IntVec3>();
		public Dictionary<IntVec3, TerrainDef> terrainGrid = new Dictionary<IntVec3, TerrainDef>();
		public TerrainDef defaultTerrain = DefDatabase<TerrainDef>.GetNamedSilentFail("Soil");
		public List<MapComponent> components = new List<MapComponent>();

		/// <summary>A square map of the given size, with one of every MapComponent subclass loaded.</summary>
		public Map(int size)
		{
			Size = new IntVec3(size, 1, size);
			cellIndices = new CellIndices { mapSizeX = size, mapSizeZ = size };
			var sections = (size + 16) / 17;
			mapDrawer.SectionCount = new IntVec2(sections, sections);
			mapDrawer.sections = new Section[sections, sections];
			for (var i = 0; i < sections; i++)
				for (var j = 0; j < sections; j++)
					mapDrawer.sections[i, j] = new Section();
			thingGrid.map = mapPawns.map = this;
			foreach (var type in LoadedModManager.RunningMods.SelectMany(m => m.assemblies).Concat(new[] { typeof(Map).Assembly }).Distinct()
				.SelectMany(a => a.GetTypes()).Where(t => typeof(MapComponent).IsAssignableFrom(t) && !t.IsAbstract))
			{
				components.Add((MapComponent)Activator.CreateInstance(type, this));
			}
		}

		public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
	}

	public abstract class MapComponent : IExposable
	{
		public Map map;
		public MapComponent(Map map) { this.map = map; }
		public virtual void MapComponentTick() { }
		public virtual void ExposeData() { }
	}

	public static class GenTemperature
	{
		public static float GetTemperatureForCell(IntVec3 c, Map map) => c.UsesOutdoorTemperature(map) ? map.outdoorTemperature : map.room.Temperature;

		public static float ControlTemperatureTempChange(IntVec3 cell, Map map, float energyLimit, float targetTemperature)
		{
			var room = cell.GetRoom(map);
			var change = energyLimit / room.CellCount;
			return energyLimit > 0f ? Mathf.Max(0f, Mathf.Min(change, targetTemperature - room.Temperature)) : Mathf.Min(0f, Mathf.Max(change, targetTemperature - room.Temperature));
		}

		public static void PushHeat(IntVec3 c, Map map, float energy)
		{
			// Heat on an unroofed cell is dropped, and indoor heat goes to the single map-wide
			// room, divided by its CellCount (100 unless set); RimWorld spreads heat over the
			// cell's actual room.
			if (!c.UsesOutdoorTemperature(map)) map.room.Temperature += energy / map.room.CellCount;
		}
	}

	public enum ProgramState { Entry, Playing }

	public class Game
	{
		public List<Map> Maps = new List<Map>();
		public TickManager tickManager = new TickManager();
		public LetterStack letterStack = new LetterStack();
		public DesignatorManager designatorManager = new DesignatorManager();
	}

	public static class Current
	{
		public static Game Game;
		public static ProgramState ProgramState;
	}

	public static class Find
	{
		public static WindowStack WindowStack = new WindowStack();
		public static TickManager TickManager => Current.Game.tickManager;
		public static LetterStack LetterStack => Current.Game.letterStack;
		public static DesignatorManager DesignatorManager => Current.Game.designatorManager;
		public static Map CurrentMap => Current.Game?.Maps.FirstOrDefault();
	}

	public class TickManager
	{
		public int TicksGame;

		/// <summary>
		/// Every spawned thing ticks on every tick here, with none of RimWorld's rare or long tick
		/// intervals, and each map's components tick after that map's things.
		/// </summary>
		public void DoSingleTick()
		{
			TicksGame++;
			foreach (var map in Current.Game.Maps)
			{
				foreach (var thing in map.listerThings.AllThings.ToList())
				{
					if (thing.Spawned) thing.Tick();
				}
				map.components.ForEach(c => c.MapComponentTick());
			}
		}
	}
}
