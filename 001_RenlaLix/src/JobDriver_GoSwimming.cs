/*
 * Drives a pawn's swim in a fillable tub. The pawn walks to a cell next to the tub, then enters by
 * joining the tub's occupants and taking the Washing hediff. It then repeatedly picks an inner
 * cell and swims there in 120-tick stretches while swimticker applies comfort, hydrotherapy,
 * cleaning and joy. When the joy duration passes or joy is full, it jumps to the exit toils.
 * Finishac, registered as a finish action, undoes the entry state however the job ends.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace RenlaLix
{
	public class JobDriver_GoSwimming : JobDriver
	{
		public Building_FillableThing tub
		{
			get
			{
				return job.GetTarget(TargetIndex.A).Thing as Building_FillableThing;
			}
		}

		/// <summary>
		/// Reserving with joyMaxParticipants lets several pawns share one tub.
		/// </summary>
		public override bool TryMakePreToilReservations(bool errorOnFailed)
		{
			return pawn.Reserve(job.targetA, job, job.def.joyMaxParticipants, 0, null, errorOnFailed);
		}

		public override void ExposeData()
		{
			base.ExposeData();
			// After a load, adds the pawn back to the tub's occupants, mirroring the entry toil;
			// Finishac removes it again.
			if (Scribe.mode == LoadSaveMode.PostLoadInit)
			{
				tub.occupants.Add(pawn);
			}
		}

		public void swimticker()
		{
			var actor = GetActor();
			// Clears cached and apparel graphics every tick, and Finishac resolves the apparel
			// graphics again at the end.
			actor.Drawer.renderer.graphics.ClearCache();
			actor.Drawer.renderer.graphics.apparelGraphics.Clear();
			PawnUtility.GainComfortFromCellIfPossible(actor, false);
			SanitationUtil.Hydrotherapy(pawn, tub, false);
			pawn.needs.TryGetNeed<Need_Hygiene>()?.clean(tub.cleanedPerTick);
		    // Prisoners skip the joy-based end check here.
		    if (!pawn.IsPrisoner)
		    {
		        JoyUtility.JoyTickCheckEnd(pawn, JoyTickFullJoyAction.GoToNextToil, 1f, tub);
		    }
		}

		public static Toil FindRandomCell(TargetIndex adjacentToInd, TargetIndex cellInd)
		{
			var findCell = new Toil();
			findCell.initAction = delegate
			{
				var actor = findCell.actor;
				var curJob = actor.CurJob;
				var target = curJob.GetTarget(adjacentToInd);
				// Picks among footprint cells one step in from the edge that the actor can
				// reserve, so a 5x5 tub offers its inner 3x3.
				var randomElement = GenAdj.OccupiedRect(target.Thing).ContractedBy(1).Cells.Where(x => actor.CanReserve(x)).RandomElement();
				curJob.SetTarget(cellInd, randomElement);
			};
			return findCell;
		}

		public void Finishac()
		{
			JoyUtility.TryGainRecRoomThought(pawn);

		    if (pawn.health.hediffSet.HasHediff(DubDef.Washing))
		    {
		        pawn.health.RemoveHediff(pawn.health.hediffSet.GetFirstHediffOfDef(DubDef.Washing));
		    }

			if (tub != null)
			{
				tub.occupants.Remove(pawn);
				// A steam geyser under any footprint cell grants the HeatedPool memory.
				var overGeyser = Enumerable.Any(GenAdj.OccupiedRect(tub), delegate(IntVec3 vec)
				{
					return vec.GetFirstThing<Building_SteamGeyser>(tub.Map) != null;
				});
				var thoughtDef = ThoughtDef.Named("HeatedPool");
				if (overGeyser && thoughtDef != null)
				{
					pawn.needs.mood.thoughts.memories.TryGainMemory(thoughtDef, pawn);
				}
			}
			pawn.Drawer.renderer.graphics.ResolveApparelGraphics();
			MoteMaker.MakeInteractionOverlay(ThingDef.Named("Mote_WaterSplashes"), pawn, pawn);
		}

		public override IEnumerable<Toil> MakeNewToils()
		{
			this.EndOnDespawnedOrNull(TargetIndex.A);
			AddFinishAction(Finishac);
			// Kept as its own toil instance so the swim loop can jump to it. It is yielded later
			// as the start of the exit sequence.
			var exitpool = Toils_Misc.FindRandomAdjacentReachableCell(TargetIndex.A, TargetIndex.B);
			yield return Toils_Misc.FindRandomAdjacentReachableCell(TargetIndex.A, TargetIndex.B);
			yield return Toils_Reserve.Reserve(TargetIndex.B);
			yield return Toils_Goto.GotoCell(TargetIndex.B, PathEndMode.OnCell);
			yield return Toils_Reserve.Release(TargetIndex.B);
		    yield return new Toil() { initAction = () =>
		    {
		        tub.occupants.Add(pawn);
		        job.locomotionUrgency = LocomotionUrgency.Walk;
				

		        pawn.health.hediffSet.AddDirect(HediffMaker.MakeHediff(DubDef.Washing, pawn));
		    } };
			var chooseCell = FindRandomCell(TargetIndex.A, TargetIndex.B);
			yield return chooseCell;
			yield return Toils_Reserve.Reserve(TargetIndex.B);
			var gotoswim = Toils_Goto.GotoCell(TargetIndex.B, PathEndMode.OnCell);
			gotoswim.socialMode = RandomSocialMode.SuperActive;
			gotoswim.tickAction = swimticker;
			yield return gotoswim;
			var toil = new Toil();
			toil.tickAction = delegate
			{
				try
				{
					swimticker();
					// Leaves for the exit once more than the def's joy duration has passed since
					// startTick, or once joy is nearly full.
					if (Find.TickManager.TicksGame > startTick + job.def.joyDuration)
					{
						JumpToToil(exitpool);
						
						GlobalTextureAtlasManager.TryMarkPawnFrameSetDirty(pawn);
						return;
					}

					if (pawn.needs.joy.CurLevel > 0.9999f)
					{
						JumpToToil(exitpool);

						GlobalTextureAtlasManager.TryMarkPawnFrameSetDirty(pawn);
					}
				}
				catch
				{
				}
			};
			toil.socialMode = RandomSocialMode.SuperActive;
			// Each swim stretch lasts 120 ticks. Then the reservation is released and the loop
			// jumps back to chooseCell for a new spot.
			toil.defaultCompleteMode = ToilCompleteMode.Delay;
			toil.defaultDuration = 120;
			yield return toil;
			yield return Toils_Reserve.Release(TargetIndex.B);
			yield return Toils_Jump.Jump(chooseCell);
			yield return exitpool;
			yield return Toils_Reserve.Reserve(TargetIndex.B);
			yield return Toils_Goto.GotoCell(TargetIndex.B, PathEndMode.OnCell);
			yield return Toils_Reserve.Release(TargetIndex.B);
			yield return Toils_General.Wait(30, TargetIndex.None).WithEffect(DubDef.WashingEffect, TargetIndex.B);
		}
	}
}
