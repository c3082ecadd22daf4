/*
 * Base comp for buildings that hold sewage. It keeps the buffer and the Blocked flag, saves both,
 * and decides whether the building is working from its optional sibling comps. Those sibling comps
 * are looked up once at spawn, and a god-mode gizmo fills the buffer for testing.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace RenlaLix
{
    public class CompProperties_SewageHandler : CompProperties
    {
        public int priority;
        public float capacity = 10000f;
    }

    public class CompSewageHandler : ThingComp
    {
        public bool Blocked;
        public CompBreakdownable breakdownableComp;
        public CompRefuelable fuelComp;
        public CompPipe PipeComp;
        public CompPowerTrader powerComp;

        public float sewageBuffer;

        public CompProperties_SewageHandler Props => (CompProperties_SewageHandler)props;

        /// <summary>
        /// Each missing sibling comp counts as satisfied, so a building without power, fuel or
        /// breakdown comps only needs its flick switch to want it on. Before PostSpawnSetup runs,
        /// all three references are null and are skipped the same way.
        /// </summary>
        public virtual bool WorkingNow => FlickUtility.WantsToBeOn(parent)
                                          && (powerComp == null || powerComp.PowerOn)
                                          && (fuelComp == null || fuelComp.HasFuel)
                                          && (breakdownableComp == null || !breakdownableComp.BrokenDown);

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref Blocked, "Blocked");
            Scribe_Values.Look(ref sewageBuffer, "sewageBuffer");
        }

        [Multiplayer.API.SyncMethod]
        public void philcollins()
        {
            // Sets the buffer exactly to capacity, so tanks report Blocked on their next tick.
            sewageBuffer = Props.capacity;
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            if(DebugSettings.godMode)
            {
                var command_Action = new Command_Action();
                command_Action.defaultLabel = "Fill";
                command_Action.defaultDesc = "Fill";
                command_Action.action = philcollins;
                yield return command_Action;
            }
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);

            // Takes the first pipe comp when the building has several, and null when it has none.
            PipeComp = parent.GetComps<CompPipe>().FirstOrDefault();
            powerComp = parent.GetComp<CompPowerTrader>();
            breakdownableComp = parent.GetComp<CompBreakdownable>();
            fuelComp = parent.GetComp<CompRefuelable>();
        }
    }
}
