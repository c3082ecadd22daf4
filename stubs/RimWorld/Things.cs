// Stand-in for RimWorld's things and comps (Assembly-CSharp): made, spawned, ticked, saved and destroyed
// on a stand-in map; drawing does nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
	public enum DestroyMode { Vanish, KillFinalize, Deconstruct }
	public interface IThingHolder { }

	public class Thing : IExposable
	{
		public ThingDef def;
		public int thingIDNumber;
		public IntVec3 Position;
		public Rot4 Rotation;
		public Map Map;
		public Faction Faction;
		public ThingDef Stuff;
		public int HitPoints = 100;
		public bool Destroyed, forbidden;
		public bool Spawned => Map != null;
		public string Label => def.label;
		public Vector3 DrawPos => Position.ToVector3Shifted();
		/// <summary>
		/// Always null in this stub; in RimWorld a spawned thing reports its map, and a held thing
		/// reports its holder.
		/// </summary>
		public IThingHolder ParentHolder => null;
		public float AmbientTemperature => GenTemperature.GetTemperatureForCell(Position, Map);
		public bool IsHashIntervalTick(int interval) => (Find.TickManager.TicksGame + thingIDNumber) % interval == 0;
		public void SetStuffDirect(ThingDef stuff) => Stuff = stuff;
		public virtual void PostMake() { }
		public virtual void Tick() { }
		public virtual void Draw() { }
		public virtual void ExposeData() { }
		public virtual string GetInspectString() => "";
		public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }

		public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			Map = map;
			map.listerThings.AllThings.Add(this);
		}

		public virtual void DeSpawn()
		{
			Map.listerThings.AllThings.Remove(this);
			Map = null;
		}

		public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
		{
			var map = Map;
			if (Spawned) DeSpawn();
			Destroyed = true;
			PostDestroy(mode, map);
		}

		public virtual void PostDestroy(DestroyMode mode, Map previousMap) { }

		/// <summary>
		/// This stub only subtracts the amount, cut to an int, from hit points and destroys the
		/// thing with KillFinalize at zero or below. RimWorld routes damage through the damage
		/// def's worker, with armor and other effects.
		/// </summary>
		public void TakeDamage(DamageInfo dinfo)
		{
			HitPoints -= (int)dinfo.Amount;
			if (HitPoints <= 0) Destroy(DestroyMode.KillFinalize);
		}
	}

	public struct DamageInfo
	{
		public DamageDef Def;
		public float Amount;
		public DamageInfo(DamageDef def, float amount) { Def = def; Amount = amount; }
	}

	public class ThingWithComps : Thing
	{
		public List<ThingComp> comps = new List<ThingComp>();
		public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
		public IEnumerable<T> GetComps<T>() where T : ThingComp => comps.OfType<T>();

		public void InitializeComps()
		{
			foreach (var props in def.comps)
			{
				var comp = (ThingComp)Activator.CreateInstance(props.compClass);
				comp.parent = this;
				comps.Add(comp);
				comp.Initialize(props);
			}
		}

		public override void SpawnSetup(Map map, bool respawningAfterLoad)
		{
			base.SpawnSetup(map, respawningAfterLoad);
			comps.ForEach(c => c.PostSpawnSetup(respawningAfterLoad));
		}

		public override void DeSpawn()
		{
			var map = Map;
			base.DeSpawn();
			comps.ForEach(c => c.PostDeSpawn(map));
		}

		public override void PostDestroy(DestroyMode mode, Map previousMap) => comps.ForEach(c => c.PostDestroy(mode, previousMap));
		public override void Tick() => comps.ForEach(c => c.CompTick());
		public override void Draw() => comps.ForEach(c => c.PostDraw());
		public override void ExposeData() => comps.ForEach(c => c.PostExposeData());
		public override string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => !string.IsNullOrEmpty(s)));
		public override IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(c => c.CompGetGizmosExtra());
	}

	public class ThingComp
	{
		public ThingWithComps parent;
		public CompProperties props;
		public IThingHolder ParentHolder => parent.ParentHolder;
		public virtual void Initialize(CompProperties props) => this.props = props;
		public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
		public virtual void PostDeSpawn(Map map) { }
		public virtual void PostDestroy(DestroyMode mode, Map previousMap) { }
		public virtual void CompTick() { }
		public virtual void PostExposeData() { }
		public virtual void PostDraw() { }
		public virtual void PostDrawExtraSelectionOverlays() { }
		public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
		public virtual string CompInspectStringExtra() => null;
	}

	public static class ThingCompUtility
	{
		public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
	}

	public class Building : ThingWithComps
	{
		/// <summary>
		/// Always true here, whatever the faction; RimWorld's check can refuse a claim.
		/// </summary>
		public bool ClaimableBy(Faction faction) => true;
	}

	public class Filth : Thing
	{
		public int thickness = 1;
		public void ThickenFilth() => thickness++;
	}

	public class Mote : Thing
	{
		public Vector3 exactPosition, exactScale;
		public float rotationRate;
		public float Scale { set => exactScale = new Vector3(value, 1f, value); }
	}

	public class MoteThrown : Mote
	{
		/// <summary>
		/// Both arguments are ignored, so a thrown mote never moves in this stub, unlike RimWorld,
		/// which sets its velocity.
		/// </summary>
		public void SetVelocity(float angle, float speed) { }
	}

	public class MinifiedThing : ThingWithComps, IThingHolder { }

	public static class ThingMaker
	{
		/// <summary>
		/// IDs come from one static counter that keeps counting across games and tests here;
		/// RimWorld takes them from the current game's unique ID manager.
		/// </summary>
		private static int nextID = 1;

		public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
		{
			var thing = (Thing)Activator.CreateInstance(def.thingClass);
			thing.def = def;
			thing.Stuff = stuff;
			thing.thingIDNumber = nextID++;
			(thing as ThingWithComps)?.InitializeComps();
			thing.PostMake();
			return thing;
		}
	}

	public static class GenSpawn
	{
		public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, Rot4 rot = default)
		{
			newThing.Position = loc;
			newThing.Rotation = rot;
			newThing.SpawnSetup(map, false);
			return newThing;
		}
	}

	public static class FilthMaker
	{
		/// <summary>
		/// This stub always returns true and thickens without limit; RimWorld can fail to make
		/// filth on a cell and caps filth thickness.
		/// </summary>
		public static bool TryMakeFilth(IntVec3 c, Map map, ThingDef filthDef, int count = 1)
		{
			var filth = c.GetFirstThing(map, filthDef) as Filth ?? (Filth)GenSpawn.Spawn(ThingMaker.MakeThing(filthDef), c, map);
			for (var i = 1; i < count; i++) filth.ThickenFilth();
			return true;
		}
	}

	public static class GenPlace
	{
		public static bool TryFindPlaceSpotNear(IntVec3 center, Map map, Thing thing, bool allowStacking, out IntVec3 bestSpot, Predicate<IntVec3> extraValidator)
		{
			bestSpot = GenRadial.RadialCellsAround(center, 5f).FirstOrDefault(c => c.InBounds(map) && c.GetEdifice(map)?.def.passability != Traversability.Impassable && (extraValidator == null || extraValidator(c)));
			return bestSpot.InBounds(map);
		}
	}
}

namespace RimWorld
{
	using Verse;

	public class Faction { public static readonly Faction OfPlayer = new Faction(); }
	public class Building_PlantGrower : Building { }
	public class Building_SteamGeyser : Building { }
	public class Fire : Thing { }
	public class CompQuality : ThingComp { }
	public class CompArt : ThingComp { }
	public class CompProperties_Art : CompProperties { public CompProperties_Art() { compClass = typeof(CompArt); } }
	public class CompProperties_Flickable : CompProperties { public CompProperties_Flickable() { compClass = typeof(CompFlickable); } }
	public class CompProperties_Breakdownable : CompProperties { public CompProperties_Breakdownable() { compClass = typeof(CompBreakdownable); } }
	public class CompProperties_Power : CompProperties { public CompProperties_Power() { compClass = typeof(CompPowerTrader); } }
	public class CompProperties_HeatPusher : CompProperties { public float heatPerSecond; public CompProperties_HeatPusher() { compClass = typeof(CompHeatPusher); } }
	public class ThingFilter { }

	public class CompProperties_Refuelable : CompProperties
	{
		public float fuelCapacity = 2f, fuelConsumptionRate = 1f;
		public bool consumeFuelOnlyWhenUsed, drawOutOfFuelOverlay = true, drawFuelGaugeInMap;
		public string fuelLabel;
		public ThingFilter fuelFilter;
		public CompProperties_Refuelable() { compClass = typeof(CompRefuelable); }
	}

	public class CompFlickable : ThingComp
	{
		public bool switchOnInt = true;
		public bool SwitchIsOn { get => switchOnInt; set => switchOnInt = value; }
		public override void PostExposeData() => Scribe_Values.Look(ref switchOnInt, "switchOn", true);
	}

	public static class FlickUtility
	{
		public static bool WantsToBeOn(Thing t) => t.TryGetComp<CompFlickable>()?.SwitchIsOn ?? true;
	}

	public class CompPowerTrader : ThingComp { public bool PowerOn = true; }
	public class CompBreakdownable : ThingComp { public bool BrokenDown; }

	public class CompRefuelable : ThingComp
	{
		public float fuel;
		public CompProperties_Refuelable Props => (CompProperties_Refuelable)props;
		public float Fuel => fuel;
		public bool HasFuel => fuel > 0f;
		public void Refuel(float amount) => fuel = Mathf.Min(fuel + amount, Props.fuelCapacity);
		public void ConsumeFuel(float amount) => fuel = Mathf.Max(fuel - amount, 0f);
		public override void PostExposeData() => Scribe_Values.Look(ref fuel, "fuel");
		public override string CompInspectStringExtra() => $"{Props.fuelLabel}: {fuel:0.#} / {Props.fuelCapacity:0.#}";

		public override void CompTick()
		{
			if (!Props.consumeFuelOnlyWhenUsed) ConsumeFuel(Props.fuelConsumptionRate / GenDate.TicksPerDay);
		}
	}

	public class CompHeatPusher : ThingComp
	{
		public CompProperties_HeatPusher Props => (CompProperties_HeatPusher)props;
		public virtual bool ShouldPushHeatNow => parent.Spawned;

		public override void CompTick()
		{
			if (parent.IsHashIntervalTick(60) && ShouldPushHeatNow) GenTemperature.PushHeat(parent.Position, parent.Map, Props.heatPerSecond);
		}
	}

	public class CompHeatPusherPowered : CompHeatPusher
	{
		public override bool ShouldPushHeatNow => base.ShouldPushHeatNow && (parent.GetComp<CompPowerTrader>()?.PowerOn ?? true);
	}
}
