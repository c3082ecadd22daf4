/*
 * Sprinklers take water from the water towers on their pipe net to irrigate fertile ground, put
 * out fires and cool the room they stand in. Every 60 ticks, if the sprinkler is spawned, told to
 * spray and switched on, CompTick calls TrySpray. TrySpray acts only if the towers together hold
 * enough water for the current radius. IsSpraying is cleared at each check and set again by a
 * successful spray, and while it is set a looping sound is kept alive every tick.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace RenlaLix
{
    public class CompProperties_Sprinkler : CompProperties
    {
        /// <summary>
        /// Water used per covered cell on each spray.
        /// </summary>
        public float usagePerCell = 0.16f;

        public CompProperties_Sprinkler()
        {
            compClass = typeof(CompAirconBaseUnit);
        }
    }

    public abstract class CompSprinkler : ThingComp
    {
        public bool IsSpraying;
        public CompPipe PipeComp;
        public float radius = 6.9f;
        public bool ShouldSpray;
        public float usagePerCell = 0.16f;
        public CompFlickable flicker;
        private Sustainer spraySustainer;
        public CompProperties_Sprinkler Props => (CompProperties_Sprinkler)props;
        /// <summary>
        /// Reads usagePerCell from the props, not the field of the same name. A radius of 1.9 holds
        /// 9 cells, so usage is 9 x 0.16 = 1.44.
        /// </summary>
        public float usage => Props.usagePerCell * GenRadial.NumCellsInRadius(radius);
        public virtual bool ShouldIrrigate => true;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            flicker = parent.GetComp<CompFlickable>();
            PipeComp = parent.GetComp<CompPipe>();
        }

        public void StartSpraySustainer()
        {
            var info = SoundInfo.InMap(parent, MaintenanceType.PerTick);
            spraySustainer = ZenreRex.sprinklers.TrySpawnSustainer(info);
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref radius, "radius", 6.9f);
        }

        public override void CompTick()
        {
            base.CompTick();
            // The sustainer is maintained per tick, so it is restarted when missing or ended, and
            // otherwise kept alive every tick until IsSpraying goes false.
            if(IsSpraying)
            {
                if(spraySustainer == null)
                {
                    StartSpraySustainer();
                }
                else if(spraySustainer.Ended)
                {
                    StartSpraySustainer();
                }
                else
                {
                    spraySustainer.Maintain();
                }
            }

            if(!parent.IsHashIntervalTick(60))
            {
                return;
            }

            if(!parent.Spawned)
            {
                return;
            }

            // This is cleared before the checks below, so any failed check or failed spray stops
            // the sound from the next tick on.
            IsSpraying = false;
            if(!ShouldSpray)
            {
                return;
            }

            if(flicker != null && !flicker.SwitchIsOn)
            {
                return;
            }

            TrySpray();
        }

        public override void PostDrawExtraSelectionOverlays()
        {
            base.PostDrawExtraSelectionOverlays();
            PipeComp.pipeNet.MapComp.IrrigationGrid.MarkForDraw();
            GenDraw.DrawRadiusRing(parent.Position, radius);
        }

        public void Cooling()
        {
            if(!parent.Position.UsesOutdoorTemperature(parent.Map))
            {
                var ambientTemperature = parent.AmbientTemperature;
                // Only rooms above 20 degrees are cooled, and the strength reaches 1 at 120. At 70
                // degrees the strength is 0.5 and the energy is about -208.
                var strength = Mathf.InverseLerp(20f, 120f, ambientTemperature);
                strength = Mathf.Clamp01(strength);
                var energy = -100f * strength * 4.16666651f;
                var tempChange =
                    GenTemperature.ControlTemperatureTempChange(parent.Position, parent.Map, energy, 20f);
                if(!Mathf.Approximately(tempChange, 0f))
                {
                    parent.GetRoom(RegionType.Set_All).Temperature += tempChange;
                }
            }
        }

        public bool TrySpray()
        {
            var map = parent.Map;
            if(map == null)
            {
                return false;
            }

            if(PipeComp?.pipeNet == null)
            {
                return false;
            }

            // The total is checked before any water is taken, so a spray either gets its full
            // usage or draws nothing.
            if(PipeComp.pipeNet.WaterTowers.NullOrEmpty() || PipeComp.pipeNet.WaterTowers
                .Sum(x => x.WaterStorage) < usage)
            {
                return false;
            }

            IsSpraying = true;
            var remaining = usage;
            // Towers are drained in random order until the need is met. With usage 1.44 and towers
            // holding 1.0 and 5.0, taking the 1.0 tower first leaves 0.44 to draw from the other.
            foreach(var tower in PipeComp.pipeNet.WaterTowers.InRandomOrder())
            {
                var drawn = Mathf.Min(tower.WaterStorage, remaining);
                tower.WaterStorage -= drawn;
                if(float.IsNaN(tower.WaterStorage))
                {
                    tower.WaterStorage = 0;
                    Log.Error("NaN on WaterStorage in TrySpray");
                }

                remaining -= drawn;
                if(remaining <= 0f)
                {
                    break;
                }
            }

            Cooling();

            var cellCount = GenRadial.NumCellsInRadius(radius);
            for(var i = 0; i < cellCount; i++)
            {
                var pos = parent.Position + GenRadial.RadialPattern[i];
                // Cells are walked in radial order and skipped when line of sight from the
                // sprinkler is blocked, so walls shield cells inside the radius.
                if(!GenSight.LineOfSight(parent.Position, pos, map))
                {
                    continue;
                }

                if(pos.ContainsStaticFire(map))
                {
                    // Only the first fire in a burning cell takes 10 extinguish damage per spray.
                    var firstThing =
                        pos.GetFirstThing(map, ThingDefOf.Fire);
                    firstThing?.TakeDamage(new DamageInfo(DamageDefOf.Extinguish, 10f));
                }

                if(ShouldIrrigate && pos.GetTerrain(map).fertility > 0f)
                {
                    // Fertile cells gain 3 irrigation per spray, capped at 100.
                    PipeComp.pipeNet.MapComp.IrrigationGrid.AddAtCapped(pos, 3f, 100);
                }
            }

            var moteThrown =
                (MoteThrown)ThingMaker.MakeThing(ThingDef.Named("Mote_Irrigation"));
            // The mote is scaled to the spray's diameter and spins one way or the other at random.
            moteThrown.exactScale = new Vector3(radius * 2f, 1f, radius * 2f);
            moteThrown.rotationRate = Rand.Chance(0.5f) ? (-30) : (30);
            moteThrown.exactPosition = parent.Position.ToVector3Shifted();
            GenSpawn.Spawn(moteThrown, parent.Position, map);
            return true;
        }

        [Multiplayer.API.SyncMethod]
        public void sprinkDown()
        {
            // Steps of 1 keep the radius between 1.9 and 6.9, so at 1.9 the down step leaves it
            // unchanged.
            radius = Mathf.Max(1.9f, radius - 1f);
        }

        [Multiplayer.API.SyncMethod]
        public void sprinkUp()
        {
            radius = Mathf.Min(6.9f, radius + 1f);
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach(var c in base.CompGetGizmosExtra())
            {
                yield return c;
            }

            var rangeDown = new Command_Action();
            rangeDown.action = sprinkDown;
            rangeDown.defaultLabel = "CommandSprinkleDown".Translate();
            rangeDown.defaultDesc = "CommandSprinkleDown".Translate();
            rangeDown.hotKey = KeyBindingDefOf.Misc5;
            rangeDown.icon = ContentFinder<Texture2D>.Get("MIVIREX/UI/rangeDown");
            yield return rangeDown;
            var rangeUp = new Command_Action();
            rangeUp.action = sprinkUp;
            rangeUp.defaultLabel = "CommandSprinkleUp".Translate();
            rangeUp.defaultDesc = "CommandSprinkleUp".Translate();
            rangeUp.hotKey = KeyBindingDefOf.Misc4;
            rangeUp.icon = ContentFinder<Texture2D>.Get("MIVIREX/UI/rangeUp");
            yield return rangeUp;
        }
    }
}
