// Stand-in for RimWorld's pawns (Assembly-CSharp): needs, hediffs, stats, thoughts, traits, guest state and a
// job runner whose toils run in order (goto moves the pawn at once; reservations are always granted).
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI;

namespace Verse
{
	/// <summary>
	/// Keeps a pawn's trackers together: PostMake builds needs, health and jobs, Tick runs the
	/// current job driver every tick and each need's interval every 150 ticks, and a started job
	/// runs its toils through ReadyForNextToil and DriverTick until none are left.
	/// </summary>
	public class Pawn : ThingWithComps
	{
		public Pawn_NeedsTracker needs;
		public Pawn_HealthTracker health;
		public Pawn_StoryTracker story = new Pawn_StoryTracker();
		public Pawn_GuestTracker guest = new Pawn_GuestTracker();
		public Pawn_JobTracker jobs;
		public Pawn_DrawTracker Drawer = new Pawn_DrawTracker();
		public RaceProperties RaceProps => def.race;
		public bool Dead => health.Dead;
		public bool IsPrisoner => guest.IsPrisoner;
		public Job CurJob => jobs.curJob;

		public override void PostMake()
		{
			needs = new Pawn_NeedsTracker { pawn = this };
			health = new Pawn_HealthTracker { pawn = this };
			jobs = new Pawn_JobTracker { pawn = this };
			needs.AddOrRemoveNeedsAsAppropriate();
		}

		public override void Tick()
		{
			base.Tick();
			jobs.curDriver?.DriverTick();
			if (IsHashIntervalTick(150)) needs.allNeeds.ForEach(n => n.NeedInterval());
		}
	}

	public class Pawn_DrawTracker { public PawnRenderer renderer = new PawnRenderer(); }
	public class PawnRenderer { public PawnGraphicSet graphics = new PawnGraphicSet(); }

	public class PawnGraphicSet
	{
		public List<object> apparelGraphics = new List<object>();
		public void ClearCache() { }
		public void ResolveApparelGraphics() { }
	}

	public class BodyPartRecord { }

	public class Hediff
	{
		public HediffDef def;
		public Pawn pawn;
		public virtual float Severity { get; set; }
		public HediffStage CurStage => def.stages?.LastOrDefault(s => Severity >= s.minSeverity);
	}

	public class Hediff_Injury : Hediff
	{
		public void Heal(float amount)
		{
			Severity -= amount;
			if (Severity <= 0f) pawn.health.RemoveHediff(this);
		}
	}

	public static class HediffMaker
	{
		public static Hediff MakeHediff(HediffDef def, Pawn pawn, BodyPartRecord partRecord = null)
		{
			var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
			hediff.def = def;
			hediff.pawn = pawn;
			hediff.Severity = def.initialSeverity;
			return hediff;
		}
	}

	public class HediffSet
	{
		public List<Hediff> hediffs = new List<Hediff>();
		public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
		public bool HasHediff(HediffDef def) => GetFirstHediffOfDef(def) != null;
		public void AddDirect(Hediff hediff) => hediffs.Add(hediff);
	}

	public class Pawn_HealthTracker
	{
		public Pawn pawn;
		public HediffSet hediffSet = new HediffSet();
		public bool Dead;
		public void AddHediff(Hediff hediff, BodyPartRecord part = null) => hediffSet.AddDirect(hediff);
		public void RemoveHediff(Hediff hediff) => hediffSet.hediffs.Remove(hediff);
	}

	public class Pawn_NeedsTracker
	{
		public Pawn pawn;
		public List<Need> allNeeds = new List<Need>();
		public Need_Mood mood => TryGetNeed<Need_Mood>();
		public Need_Joy joy => TryGetNeed<Need_Joy>();
		public T TryGetNeed<T>() where T : Need => allNeeds.OfType<T>().FirstOrDefault();

		public void AddOrRemoveNeedsAsAppropriate()
		{
			// Every loaded NeedDef is added at level 0.5, whatever the pawn's race, and no need is
			// ever removed; RimWorld keeps only the needs that apply to the pawn.
			foreach (var def in DefDatabase<NeedDef>.AllDefs.Where(d => allNeeds.All(n => n.def != d)))
			{
				var need = (Need)Activator.CreateInstance(def.needClass, pawn);
				need.def = def;
				need.CurLevel = 0.5f;
				allNeeds.Add(need);
			}
		}
	}

	public static class StatExtension
	{
		/// <summary>The def's base value, times the hediff stages' factors, then each stat part.</summary>
		public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true)
		{
			var val = thing.def.statBases?.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
			foreach (var hediff in (thing as Pawn)?.health.hediffSet.hediffs ?? new List<Hediff>())
			{
				val *= hediff.CurStage?.statFactors?.FirstOrDefault(m => m.stat == stat)?.value ?? 1f;
			}
			foreach (var part in stat.parts) part.TransformValue(StatRequest.For(thing), ref val);
			return val;
		}
	}
}

namespace RimWorld
{
	using Verse;

	public abstract class Need
	{
		public NeedDef def;
		public Pawn pawn;
		public float curLevelInt;
		public Need(Pawn pawn) { this.pawn = pawn; }
		public virtual float MaxLevel => 1f;
		public virtual float CurLevel { get => curLevelInt; set => curLevelInt = Math.Max(0f, Math.Min(value, MaxLevel)); }
		public abstract void NeedInterval();
	}

	public class Need_Mood : Need
	{
		public ThoughtHandler thoughts = new ThoughtHandler();
		public Need_Mood(Pawn pawn) : base(pawn) { thoughts.memories.pawn = pawn; }
		public override void NeedInterval() { }
	}

	public class Need_Joy : Need
	{
		public Need_Joy(Pawn pawn) : base(pawn) { }
		public override void NeedInterval() { }
	}

	public class ThoughtHandler { public MemoryThoughtHandler memories = new MemoryThoughtHandler(); }

	public class MemoryThoughtHandler
	{
		public Pawn pawn;
		public List<Thought_Memory> Memories = new List<Thought_Memory>();

		public void TryGainMemory(Thought_Memory newThought, Pawn otherPawn = null)
		{
			newThought.pawn = pawn;
			newThought.otherPawn = newThought.otherPawn ?? otherPawn;
			Memories.Add(newThought);
		}

		public void TryGainMemory(ThoughtDef def, Pawn otherPawn = null) => TryGainMemory((Thought_Memory)ThoughtMaker.MakeThought(def), otherPawn);
	}

	public class Thought { public ThoughtDef def; public Pawn pawn; }
	public class Thought_Memory : Thought { public Pawn otherPawn; public float moodPowerFactor = 1f; }
	public class Thought_MemorySocial : Thought_Memory { }

	public static class ThoughtMaker
	{
		public static Thought MakeThought(ThoughtDef def)
		{
			var thought = (Thought)Activator.CreateInstance(def.thoughtClass);
			thought.def = def;
			return thought;
		}
	}

	public class Trait { public TraitDef def; public Trait(TraitDef def) { this.def = def; } }
	public class TraitSet { public List<Trait> allTraits = new List<Trait>(); public bool HasTrait(TraitDef def) => allTraits.Any(t => t.def == def); }
	public class Pawn_StoryTracker { public TraitSet traits = new TraitSet(); }
	public class Pawn_GuestTracker { public float resistance; public bool IsPrisoner; }

	public static class StatUtility
	{
		public static void SetStatValueInList(ref List<StatModifier> modList, StatDef stat, float value)
		{
			modList = modList ?? new List<StatModifier>();
			var mod = modList.FirstOrDefault(m => m.stat == stat);
			if (mod == null) modList.Add(new StatModifier { stat = stat, value = value });
			else mod.value = value;
		}
	}

	public enum JoyTickFullJoyAction { None, EndJob, GoToNextToil }

	public static class JoyUtility
	{
		/// <summary>
		/// This always returns true here, whereas RimWorld checks weather and temperature.
		/// </summary>
		public static bool EnjoyableOutsideNow(Pawn pawn, System.Text.StringBuilder outFailReason = null) => true;
		public static void TryGainRecRoomThought(Pawn pawn) { }

		public static void JoyTickCheckEnd(Pawn pawn, JoyTickFullJoyAction fullJoyAction = JoyTickFullJoyAction.EndJob, float extraJoyGainFactor = 1f, Building joySource = null)
		{
			var joy = pawn.needs.joy;
			// The gain is a flat 0.36/2500 per call times the factor, with no job gain rate or joy
			// tolerance as in RimWorld.
			joy.CurLevel += extraJoyGainFactor * 0.36f / 2500f;
			if (joy.CurLevel < 0.9999f) return;
			if (fullJoyAction == JoyTickFullJoyAction.GoToNextToil) pawn.jobs.curDriver.ReadyForNextToil();
			else if (fullJoyAction == JoyTickFullJoyAction.EndJob) pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
		}
	}

	public static class PawnUtility
	{
		public static void GainComfortFromCellIfPossible(Pawn p, bool chairsOnly = false) { }
	}

	public abstract class JoyGiver
	{
		public JoyGiverDef def;
		public abstract Job TryGiveJob(Pawn pawn);
		public JoyGiver SetDef(JoyGiverDef def) { this.def = def; return this; }
	}

	public abstract class JoyGiver_InteractBuilding : JoyGiver
	{
		public virtual bool CanDoDuringGathering => false;
		public abstract Job TryGivePlayJob(Pawn pawn, Thing bestThing);

		public override Job TryGiveJob(Pawn pawn)
		{
			// This takes the first thing of a listed def, not the best reachable, unforbidden and
			// unreserved one that RimWorld would pick.
			var thing = pawn.Map.listerThings.AllThings.FirstOrDefault(t => def.thingDefs.Contains(t.def));
			return thing == null ? null : TryGivePlayJob(pawn, thing);
		}
	}

	public static class ForbidUtility
	{
		/// <summary>
		/// Only the flag is read; the pawn and its faction are ignored, unlike in RimWorld.
		/// </summary>
		public static bool IsForbidden(this Thing t, Pawn pawn) => t.forbidden;
	}

	public static class MoteMaker
	{
		public static void MakeInteractionOverlay(ThingDef moteDef, LocalTargetInfo A, LocalTargetInfo B) => GenSpawn.Spawn(ThingMaker.MakeThing(moteDef), A.Cell, A.Thing.Map);
	}

	public static class GlobalTextureAtlasManager
	{
		public static void TryMarkPawnFrameSetDirty(Pawn pawn) { }
	}
}

namespace Verse.AI
{
	public enum TargetIndex { None, A, B, C }
	public enum PathEndMode { None, OnCell, Touch, InteractionCell }
	public enum LocomotionUrgency { None, Amble, Walk, Jog, Sprint }
	public enum ToilCompleteMode { Undefined, Instant, PatherArrival, Delay, Never }
	public enum JobCondition { None, Ongoing, Succeeded, Incompletable, InterruptForced }

	public struct LocalTargetInfo
	{
		public Thing Thing;
		public IntVec3 cell;
		public IntVec3 Cell => Thing?.Position ?? cell;
		public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { Thing = t };
		public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo { cell = c };
	}

	public class Job
	{
		public JobDef def;
		public LocalTargetInfo targetA, targetB, targetC;
		public LocomotionUrgency locomotionUrgency;
		public Job(JobDef def, LocalTargetInfo targetA = default) { this.def = def; this.targetA = targetA; }
		public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : ind == TargetIndex.B ? targetB : targetC;

		public void SetTarget(TargetIndex ind, LocalTargetInfo pack)
		{
			if (ind == TargetIndex.A) targetA = pack;
			else if (ind == TargetIndex.B) targetB = pack;
			else targetC = pack;
		}
	}

	public static class JobMaker
	{
		public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job(def, targetA);
	}

	public class Pawn_JobTracker
	{
		public Pawn pawn;
		public Job curJob;
		public JobDriver curDriver;

		public bool TryTakeOrderedJob(Job job)
		{
			StartJob(job);
			return true;
		}

		public void StartJob(Job job)
		{
			if (curJob != null) EndCurrentJob(JobCondition.InterruptForced);
			curJob = job;
			curDriver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
			curDriver.pawn = pawn;
			curDriver.job = job;
			curDriver.startTick = Find.TickManager.TicksGame;
			// The reservation result is ignored, so the job starts even on false, where RimWorld
			// would end it.
			curDriver.TryMakePreToilReservations(false);
			foreach (var toil in curDriver.MakeNewToils())
			{
				toil.actor = pawn;
				curDriver.toils.Add(toil);
			}
			curDriver.ReadyForNextToil();
		}

		public void EndCurrentJob(JobCondition condition)
		{
			var driver = curDriver;
			curJob = null;
			curDriver = null;
			driver.ended = true;
			driver.finishActions.ForEach(a => a());
		}
	}

	public class Toil
	{
		public Pawn actor;
		public Action initAction, tickAction;
		public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
		public int defaultDuration;
		public RandomSocialMode socialMode;
	}

	public enum RandomSocialMode { Off, Quiet, Normal, SuperActive }

	public abstract class JobDriver : IExposable
	{
		public Pawn pawn;
		public Job job;
		public int startTick, curToilIndex = -1, ticksLeftThisToil;
		public bool ended;
		public List<Toil> toils = new List<Toil>();
		public List<Action> finishActions = new List<Action>();
		public List<Func<bool>> failConditions = new List<Func<bool>>();
		public Toil CurToil => curToilIndex >= 0 && curToilIndex < toils.Count ? toils[curToilIndex] : null;
		public Pawn GetActor() => pawn;
		public abstract bool TryMakePreToilReservations(bool errorOnFailed);
		public abstract IEnumerable<Toil> MakeNewToils();
		public void AddFinishAction(Action action) => finishActions.Add(action);

		public virtual void ExposeData()
		{
			Scribe_Values.Look(ref startTick, "startTick");
			Scribe_Values.Look(ref curToilIndex, "curToilIndex");
		}

		public void JumpToToil(Toil to)
		{
			curToilIndex = toils.IndexOf(to) - 1;
			ReadyForNextToil();
		}

		public void ReadyForNextToil()
		{
			if (ended) return;
			if (++curToilIndex >= toils.Count)
			{
				pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
				return;
			}
			var toil = CurToil;
			ticksLeftThisToil = toil.defaultDuration;
			toil.initAction?.Invoke();
			if (!ended && CurToil == toil && toil.defaultCompleteMode == ToilCompleteMode.Instant) ReadyForNextToil();
		}

		public void DriverTick()
		{
			var toil = CurToil;
			if (failConditions.Any(f => f()))
			{
				pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
				return;
			}
			toil.tickAction?.Invoke();
			if (!ended && CurToil == toil && toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0) ReadyForNextToil();
		}
	}

	public static class ToilEffects
	{
		public static Toil WithEffect(this Toil toil, EffecterDef effectDef, TargetIndex ind) => toil;
	}

	public static class ToilFailConditions
	{
		public static T EndOnDespawnedOrNull<T>(this T f, TargetIndex ind) where T : JobDriver
		{
			f.failConditions.Add(() => f.job.GetTarget(ind).Thing?.Spawned != true);
			return f;
		}
	}

	public static class ReservationUtility
	{
		public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, object layer = null, bool errorOnFailed = true) => true;
		public static bool CanReserve(this Pawn p, LocalTargetInfo target, int maxPawns = 1) => true;
	}

	public static class Toils_Reserve
	{
		public static Toil Reserve(TargetIndex ind, int maxPawns = 1) => new Toil();
		public static Toil Release(TargetIndex ind) => new Toil();
	}

	public static class Toils_Goto
	{
		public static Toil GotoCell(TargetIndex ind, PathEndMode peMode)
		{
			var toil = new Toil();
			// The pawn jumps to the target cell at once and the path end mode is ignored, where
			// RimWorld walks a path.
			toil.initAction = () => toil.actor.Position = toil.actor.CurJob.GetTarget(ind).Cell;
			return toil;
		}
	}

	public static class Toils_Jump
	{
		public static Toil Jump(Toil jumpTarget)
		{
			var toil = new Toil();
			toil.initAction = () => toil.actor.jobs.curDriver.JumpToToil(jumpTarget);
			return toil;
		}
	}

	public static class Toils_General
	{
		public static Toil Wait(int ticks, TargetIndex face = TargetIndex.None) => new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };
	}

	public static class Toils_Misc
	{
		public static Toil FindRandomAdjacentReachableCell(TargetIndex adjacentToInd, TargetIndex cellInd)
		{
			var toil = new Toil();
			toil.initAction = () =>
			{
				var target = toil.actor.CurJob.GetTarget(adjacentToInd).Thing;
				var rect = target.OccupiedRect();
				// Any in-bounds cell in the ring around the target may be chosen, with no check
				// that it is standable or reachable, unlike in RimWorld.
				toil.actor.CurJob.SetTarget(cellInd, rect.ExpandedBy(1).Cells.Where(c => !rect.Contains(c) && c.InBounds(target.Map)).RandomElement());
			};
			return toil;
		}
	}
}
