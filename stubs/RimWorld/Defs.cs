// Stand-in for RimWorld's def types (Assembly-CSharp): plain data, read from XML by the stand-in's loader.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
	public class Def
	{
		public string defName, label, description;
		public List<DefModExtension> modExtensions;
		public ModContentPack modContentPack;
		public virtual void ResolveReferences() { }
		public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
		public bool HasModExtension<T>() where T : DefModExtension => GetModExtension<T>() != null;
		public override string ToString() => defName;
	}

	public class DefModExtension { }

	public static class DefDatabase<T> where T : Def
	{
		public static List<T> defsList = new List<T>();
		public static Dictionary<string, T> defsByName = new Dictionary<string, T>();
		public static IEnumerable<T> AllDefs => defsList;
		public static List<T> AllDefsListForReading => defsList;

		public static void Add(T def)
		{
			if (defsByName.TryGetValue(def.defName, out var old)) defsList.Remove(old);
			defsList.Add(def);
			defsByName[def.defName] = def;
		}

		public static T GetNamedSilentFail(string defName) => defsByName.TryGetValue(defName, out var def) ? def : null;

		public static T GetNamed(string defName, bool errorOnFail = true)
		{
			var def = GetNamedSilentFail(defName);
			if (def == null && errorOnFail) Log.Error($"Failed to find {typeof(T).Name} named {defName}");
			return def;
		}
	}

	public enum ThingCategory { None, Pawn, Item, Building, Plant, Filth, Mote, Ethereal }
	public enum AltitudeLayer { Terrain, Floor, FloorEmplacement, Conduits, Filth, Item, Building, BuildingOnTop, Pawn, MoteOverhead }
	public enum Traversability { Standable, PassThroughOnly, Impassable }
	public enum FillCategory { None, Partial, Full }
	public enum TickerType { Never, Normal, Rare, Long }

	public class GraphicData { public string texPath; public Type graphicClass; public Vector2 drawSize = new Vector2(1f, 1f); }

	public class CompProperties { public Type compClass = typeof(ThingComp); }

	public class ThingDef : Def
	{
		public Type thingClass = typeof(ThingWithComps);
		public ThingCategory category;
		public IntVec2 size = new IntVec2(1, 1);
		public AltitudeLayer altitudeLayer = AltitudeLayer.Item;
		public Traversability passability;
		public float fillPercent;
		public TickerType tickerType;
		public GraphicData graphicData;
		public Graphic graphic;
		public List<CompProperties> comps = new List<CompProperties>();
		public List<RimWorld.StatModifier> statBases;
		public DesignationCategoryDef designationCategory;
		public List<RimWorld.ResearchProjectDef> researchPrerequisites;
		public RaceProperties race;
		public bool MadeFromStuff;
		public FillCategory Fillage => fillPercent >= 1f ? FillCategory.Full : fillPercent > 0f ? FillCategory.Partial : FillCategory.None;
		public T GetCompProperties<T>() where T : CompProperties => comps.OfType<T>().FirstOrDefault();
		public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamed(defName);

		public override void ResolveReferences()
		{
			// Every graphic is built as Graphic_Single and graphicClass is ignored in this stub,
			// unlike RimWorld, which builds graphicData's own class.
			if (graphicData != null) graphic = GraphicDatabase.Get<Graphic_Single>(graphicData.texPath, ShaderDatabase.Cutout, graphicData.drawSize, Color.white);
		}
	}

	public class RaceProperties { public RimWorld.FleshTypeDef fleshType; public RimWorld.FleshTypeDef FleshType => fleshType; }

	public class TerrainDef : Def
	{
		public float fertility;
		public List<string> tags;
		public bool HasTag(string tag) => tags != null && tags.Contains(tag);
	}

	public class HediffDef : Def
	{
		public Type hediffClass = typeof(Hediff);
		public float initialSeverity = 0.5f;
		public List<HediffStage> stages;
		public static HediffDef Named(string defName) => DefDatabase<HediffDef>.GetNamed(defName);
	}

	public class HediffStage { public float minSeverity; public string label; public List<RimWorld.StatModifier> statFactors; }

	public class JobDef : Def { public Type driverClass; public int joyDuration = 4000; public int joyMaxParticipants = 1; public string reportString; }
	public class DesignationDef : Def { }
	public class SoundDef : Def { }
	public class EffecterDef : Def { }
	public class KeyBindingDef : Def { }
	public class DamageDef : Def { }
	public class WeatherDef : Def { public float rainRate; }
	public class ThingCategoryDef : Def { public List<ThingDef> childThingDefs = new List<ThingDef>(); }

	public class DesignationCategoryDef : Def
	{
		public int order;
		public List<Type> specialDesignatorClasses = new List<Type>();
		public List<Designator> resolvedDesignators = new List<Designator>();
		/// <summary>
		/// Only specialDesignatorClasses become designators in this stub, unlike RimWorld, which
		/// also adds a build designator for each buildable def in the category.
		/// </summary>
		public override void ResolveReferences() => resolvedDesignators = specialDesignatorClasses.Select(t => (Designator)Activator.CreateInstance(t)).ToList();
	}
}

namespace RimWorld
{
	using Verse;

	public class StatDef : Def { public float defaultBaseValue = 1f; public List<StatPart> parts = new List<StatPart>(); }
	public class StatModifier { public StatDef stat; public float value; }
	public struct StatRequest { public Thing Thing; public bool HasThing => Thing != null; public static StatRequest For(Thing t) => new StatRequest { Thing = t }; }

	public abstract class StatPart
	{
		public StatDef parentStat;
		public abstract void TransformValue(StatRequest req, ref float val);
		public abstract string ExplanationPart(StatRequest req);
	}

	public class NeedDef : Def { public Type needClass; public float fallPerDay = 0.5f; }
	public class FleshTypeDef : Def { }
	public class TraitDef : Def { }
	public class ResearchProjectDef : Def { public float baseCost, x, y; }
	public class ThoughtStage { public string label, description; public float baseMoodEffect, baseOpinionOffset; }

	public class ThoughtDef : Def
	{
		public Type thoughtClass = typeof(Thought_Memory);
		public float durationDays = 1f;
		public int stackLimit = 1;
		public List<ThoughtStage> stages;
		public static ThoughtDef Named(string defName) => DefDatabase<ThoughtDef>.GetNamed(defName);
	}

	public class JoyGiverDef : Def
	{
		public Type giverClass;
		public JobDef jobDef;
		public List<ThingDef> thingDefs;
		public float baseChance;
		private JoyGiver worker;
		public JoyGiver Worker => worker ?? (worker = (JoyGiver)Activator.CreateInstance(giverClass)).SetDef(this);
	}

	public class IncidentDef : Def
	{
		public Type workerClass;
		public float baseChance;
		public string letterLabel, letterText;
		private IncidentWorker worker;
		public IncidentWorker Worker => worker ?? (worker = (IncidentWorker)Activator.CreateInstance(workerClass)).SetDef(this);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DefOf : Attribute { }

	[DefOf] public static class ThingDefOf { public static ThingDef Steel, Fire; }
	[DefOf] public static class TerrainDefOf { public static TerrainDef WaterShallow, WaterMovingShallow, WaterDeep, WaterMovingChestDeep, WaterOceanDeep, WaterOceanShallow; }
	[DefOf] public static class HediffDefOf { public static HediffDef FoodPoisoning, AlcoholHigh; }
	[DefOf] public static class StatDefOf { public static StatDef MarketValue, Mass; }
	[DefOf] public static class SoundDefOf { public static SoundDef Designate_DragStandard, Designate_DragStandard_Changed, Designate_SmoothSurface; }
	[DefOf] public static class KeyBindingDefOf { public static KeyBindingDef Misc1, Misc4, Misc5; }
	[DefOf] public static class DesignationDefOf { public static DesignationDef Deconstruct, Uninstall; }
	[DefOf] public static class DamageDefOf { public static DamageDef Extinguish; }
	[DefOf] public static class FleshTypeDefOf { public static FleshTypeDef Normal, Mechanoid; }
	[DefOf] public static class TraitDefOf { public static TraitDef Masochist; }
}
