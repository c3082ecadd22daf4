/*
 * Adds septic tank behaviour to the shared sewage handler. The tank keeps sewage in sewageBuffer,
 * removes part of its daily treatment rate on every tick while working, and flags itself Blocked
 * when full. Two gizmos let players choose whether the tank may be drained and above what fill
 * fraction, and EmptyNow combines both settings into one answer. When the tank is destroyed, its
 * remaining sewage is spread onto the map's sewage grid.
 */
using System.Collections.Generic;
using System.Text;
using RimWorld;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class CompProperties_SepticTank : CompProperties_SewageHandler
    {
        public float TreatedPerDay = 1500f;

        public CompProperties_SepticTank()
        {
            compClass = typeof(CompSepticTank);
        }
    }

    public class CompSepticTank : CompSewageHandler
    {
        public bool AllowDrain;

        public float PcntToEmpty = 0.5f;
        public new CompProperties_SepticTank Props => (CompProperties_SepticTank)props;

        public float Pcnt => sewageBuffer / Props.capacity;

        public bool EmptyNow
        {
            get
            {
                // Reading EmptyNow also raises a threshold below 0.1 up to 0.1, so the stored
                // setting itself is corrected, not only this result.
                if(PcntToEmpty < 0.1f)
                {
                    PcntToEmpty = 0.1f;
                }

                return AllowDrain && Pcnt > PcntToEmpty;
            }
        }

        public float TreatedPerDay => Props.TreatedPerDay * ModOption.SewageProcRate.Val;

        /// <summary>
        /// Despite the name, this is the amount per tick. With 1500 per day and a rate option of 1,
        /// 1500 / 60000 ticks gives 0.025 removed per tick.
        /// </summary>
        public float TreatedTicksPerDay => TreatedPerDay / GenDate.TicksPerDay;

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref PcntToEmpty, "PcntToEmpty", 0.5f);
            Scribe_Values.Look(ref AllowDrain, "AllowDrain");
        }

        public override void CompTick()
        {
            base.CompTick();

            // Blocked is refreshed before the working check, so a full tank reports blocked even
            // while it is off or unpowered.
            Blocked = sewageBuffer >= Props.capacity;

            if(!WorkingNow)
            {
                return;
            }

            sewageBuffer = Mathf.Max(0, sewageBuffer - TreatedTicksPerDay);
        }

        public override void PostDestroy(DestroyMode mode, Map previousMap)
        {
            base.PostDestroy(mode, previousMap);
            // The buffer is split evenly over the footprint, so 900 units in a 3x3 tank puts 100
            // on each cell.
            var perSqSewage = sewageBuffer / parent.OccupiedRect().Area;
            foreach(var c in parent.OccupiedRect().Cells)
            {
                PipeComp.MapComp.SewageGrid.AddAt(c, perSqSewage);
            }
        }

        public override string CompInspectStringExtra()
        {
            if(ParentHolder is MinifiedThing)
            {
                return base.CompInspectStringExtra();
            }


            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("SewageProcessing".Translate(TreatedPerDay,
                sewageBuffer.ToString("0.0"), Pcnt.ToStringPercent("0.0")));
            if(!AllowDrain)
            {
                stringBuilder.AppendLine("DoNotDrainTank".Translate());
            }
            else
            {
                stringBuilder.AppendLine("DrainSepticTankAt".Translate(PcntToEmpty.ToStringPercent("0.0")));
            }

            return stringBuilder.ToString().TrimEndNewlines();
        }

        /// <summary>
        /// SyncMethod sends the call through the Multiplayer API, so the new setting reaches every
        /// client.
        /// </summary>
        [Multiplayer.API.SyncMethod]
        public void SetPcntToEmpty(float value)
        {
            PcntToEmpty = value;
        }

        [Multiplayer.API.SyncMethod]
        public void SetAllow(bool value)
        {
            AllowDrain = value;
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach(var c in base.CompGetGizmosExtra())
            {
                yield return c;
            }

            // The toggle shows as active when draining is forbidden, which matches its "blocked"
            // label. The slider command below stays disabled until draining is allowed.
            yield return new Command_Toggle
            {
                defaultLabel = "DrainBlocked".Translate(),
                defaultDesc = "DrainBlocked_desc".Translate(),
                isActive = () => !AllowDrain,
                toggleAction = () => SetAllow(!AllowDrain)
            };
            yield return new Command_SetTargetDrainLevel
            {
                defaultLabel = "DrainAdd".Translate(),
                defaultDesc = "DrainAdd_desc".Translate(),
                tank = this,
                Disabled = !AllowDrain
            };
        }
    }
}
