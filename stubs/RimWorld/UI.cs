// Stand-in for RimWorld's UI, graphics and sound (Assembly-CSharp): windows are kept so a caller can act on
// them, Listing_Standard records what it draws and answers clicks marked by the caller; drawing does nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse
{
	public struct AcceptanceReport
	{
		public string Reason;
		public bool Accepted;
		public static AcceptanceReport WasAccepted => new AcceptanceReport { Accepted = true };
		public static implicit operator AcceptanceReport(bool value) => new AcceptanceReport { Accepted = value };
		public static implicit operator AcceptanceReport(string reason) => new AcceptanceReport { Reason = reason };
	}

	public class Gizmo
	{
		public bool Disabled;
		public virtual bool Visible => true;
	}

	public class Command : Gizmo
	{
		public string defaultLabel, defaultDesc;
		public Texture2D icon;
		public KeyBindingDef hotKey;
		public virtual void ProcessInput(Event ev) { }
		public virtual bool InheritInteractionsFrom(Gizmo other) => true;
	}

	public class Command_Action : Command
	{
		public Action action;
		public override void ProcessInput(Event ev) => action();
	}

	public class Command_Toggle : Command
	{
		public Func<bool> isActive;
		public Action toggleAction;
		public override void ProcessInput(Event ev) => toggleAction();
	}

	public class Window { }

	public class WindowStack
	{
		public List<Window> Windows = new List<Window>();
		/// <summary>
		/// RimWorld opens the window and runs its open hooks; this stub never opens it.
		/// </summary>
		public void Add(Window window) => Windows.Add(window);
	}

	public class Dialog_Slider : Window
	{
		public Func<int, string> textGetter;
		public int from, to, curValue;
		public Action<int> confirmAction;

		public Dialog_Slider(Func<int, string> textGetter, int from, int to, Action<int> confirmAction, int startingValue = int.MinValue)
		{
			this.textGetter = textGetter;
			this.from = from;
			this.to = to;
			this.confirmAction = confirmAction;
			curValue = startingValue == int.MinValue ? from : startingValue;
		}
	}

	public class FloatMenuOption
	{
		public string Label;
		public Action action;
		public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
	}

	public class FloatMenu : Window
	{
		public List<FloatMenuOption> options;
		public FloatMenu(List<FloatMenuOption> options) { this.options = options; }
	}

	public class Listing_Standard
	{
		public static List<string> drawn = new List<string>();
		public static HashSet<string> clicked = new HashSet<string>();
		public void Begin(Rect rect) { }
		public void End() { }

		public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
		{
			drawn.Add(label);
			if (clicked.Remove(label)) checkOn = !checkOn;
		}

		public bool ButtonTextLabeled(string label, string buttonLabel, TextAnchor anchor = TextAnchor.UpperLeft, string highlightTag = null, string tooltip = null)
		{
			drawn.Add(label + ": " + buttonLabel);
			return clicked.Remove(label);
		}
	}

	public abstract class Designator : Command
	{
		public bool useMouseIcon;
		public SoundDef soundDragSustain, soundDragChanged, soundSucceeded;
		public Map Map => Find.CurrentMap;
		public virtual int DraggableDimensions => 0;
		public virtual bool DragDrawMeasurements => false;
		/// <summary>
		/// Always true in this stub; RimWorld's check can deny interaction.
		/// </summary>
		public bool CheckCanInteract() => true;
		public override void ProcessInput(Event ev) => Find.DesignatorManager.SelectedDesignator = this;
		public abstract AcceptanceReport CanDesignateCell(IntVec3 c);
		public virtual void DesignateSingleCell(IntVec3 c) { }
		public virtual AcceptanceReport CanDesignateThing(Thing t) => false;
		public virtual void DesignateThing(Thing t) { }
		public virtual void RenderHighlight(List<IntVec3> dragCells) { }
		public virtual void SelectedUpdate() { }

		public virtual void DesignateMultiCell(IEnumerable<IntVec3> cells)
		{
			foreach (var c in cells.Where(c => CanDesignateCell(c).Accepted).ToList()) DesignateSingleCell(c);
		}
	}

	public class DesignatorManager { public Designator SelectedDesignator; }

	public class Designation
	{
		public LocalTargetInfo target;
		public DesignationDef def;
		public Designation(LocalTargetInfo target, DesignationDef def) { this.target = target; this.def = def; }
	}

	public class DesignationManager
	{
		public List<Designation> AllDesignations = new List<Designation>();
		public void AddDesignation(Designation d) => AllDesignations.Add(d);
		public Designation DesignationAt(IntVec3 c, DesignationDef def) => AllDesignations.FirstOrDefault(d => d.def == def && d.target.Thing == null && d.target.Cell == c);
		public Designation DesignationOn(Thing t, DesignationDef def) => AllDesignations.FirstOrDefault(d => d.def == def && d.target.Thing == t);
	}

	public static class DesignatorUtility
	{
		public static void RenderHighlightOverSelectableCells(Designator designator, List<IntVec3> dragCells) { }
	}

	public static class GenUI { public static void RenderMouseoverBracket() { } }
	public static class GenDraw { public static void DrawRadiusRing(IntVec3 center, float radius) { } }

	public class Graphic
	{
		public string path;
		public Material MatSingle;
		public virtual void Draw(Vector3 loc, Rot4 rot, Thing thing, float extraRotation = 0f) { }
	}

	public class Graphic_Single : Graphic { }

	public static class GraphicDatabase
	{
		/// <summary>
		/// Shader, draw size and color are ignored and a new graphic is made on every call, while
		/// RimWorld uses them and reuses graphics for equal requests.
		/// </summary>
		public static T Get<T>(string path, Shader shader, Vector2 drawSize, Color color) where T : Graphic, new() => new T { path = path, MatSingle = MaterialPool.MatFrom(path) };
	}

	public static class MaterialPool
	{
		public static Material MatFrom(string texPath) => new Material { name = texPath, mainTexture = ContentFinder<Texture2D>.Get(texPath) };
	}

	public static class ShaderDatabase { public static readonly Shader Cutout = new Shader(); }
	public static class MeshPool { public static readonly Mesh plane10 = new Mesh(); }
	/// <summary>
	/// Returns the base material itself, unlike RimWorld, which gives a material faded to the given
	/// alpha.
	/// </summary>
	public static class FadedMaterialPool { public static Material FadedVersionOf(Material baseMat, float alpha) => baseMat; }

	public interface ICellBoolGiver
	{
		Color Color { get; }
		bool GetCellBool(int index);
		Color GetCellExtraColor(int index);
	}

	public class CellBoolDrawer
	{
		public ICellBoolGiver giver;
		public CellBoolDrawer(ICellBoolGiver giver, int mapSizeX, int mapSizeZ) { this.giver = giver; }
		public void MarkForDraw() { }
		public void SetDirty() { }
	}
}

namespace Verse.Sound
{
	public enum MaintenanceType { None, PerTick, PerFrame }

	public struct SoundInfo
	{
		public Thing Maker;
		/// <summary>
		/// The maintenance type is ignored here; RimWorld keeps it in the info.
		/// </summary>
		public static SoundInfo InMap(Thing maker, MaintenanceType maint = MaintenanceType.None) => new SoundInfo { Maker = maker };
	}

	public class Sustainer
	{
		public SoundDef def;
		public bool Ended;
		public void Maintain() { }
	}

	public static class SoundStarter
	{
		/// <summary>
		/// Always gives a new sustainer that never ends and plays nothing.
		/// </summary>
		public static Sustainer TrySpawnSustainer(this SoundDef soundDef, SoundInfo info) => new Sustainer { def = soundDef };
	}
}
