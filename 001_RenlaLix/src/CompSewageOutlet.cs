/*
 * An outlet that empties its sewage buffer onto the ground in front of it. Every 60 ticks it looks
 * for the nearest cell in a rectangle that depends on its rotation. The cell must be able to hold
 * sewage and hold no more than three times the grid capacity option. If such a cell exists, it
 * dumps the whole rounded buffer there and throws a sewage mote; otherwise it marks itself
 * Blocked.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class CompSewageOutlet : CompSewageHandler
    {
        public new CompProperties_SewageHandler Props => (CompProperties_SewageHandler)props;

        /// <summary>
        /// The rectangle is 3 cells wide and 5 deep and starts one cell past the building in the
        /// facing direction. Any rotation other than north, south or east is treated as west. For
        /// example, at (10,10) facing north it covers x 9 to 11 and z 11 to 15.
        /// </summary>
        public static CellRect GetDumpCellRect(IntVec3 Position, Rot4 Rotation)
        {
            if(Rotation == Rot4.North) return new CellRect(Position.x - 1, Position.z + 1, 3, 5);
            if(Rotation == Rot4.South) return new CellRect(Position.x - 1, Position.z - 5, 3, 5);
            if(Rotation == Rot4.East) return new CellRect(Position.x + 1, Position.z - 1, 5, 3);

            return new CellRect(Position.x - 5, Position.z - 1, 5, 3);
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // Only stuff-made defs are affected: an outlet spawned without a stuff gets steel.
            if(parent.Stuff == null && parent.def.MadeFromStuff)
            {
                parent.SetStuffDirect(ThingDefOf.Steel);
            }
        }

        public bool GetSewageDumpSpot(out IntVec3 spot)
        {
            spot = IntVec3.Invalid;
            foreach(var cell in GetDumpCellRect(parent.Position, parent.Rotation).Cells.Where(x =>
                         PipeComp.MapComp.CanHaveSewage(x)
                         && PipeComp.MapComp.SewageGrid.ValueAt(x) <=
                         ModOption.SewageGridCapacity.Val * 3f))
            {
                // The search starts from IntVec3.Invalid, which lies off the map, so the first
                // qualifying cell always replaces it. On a tie the earlier cell stays, because the
                // test is strict.
                if(parent.Position.DistanceTo(cell) < parent.Position.DistanceTo(spot))
                {
                    spot = cell;
                }
            }

            return spot.IsValid;
        }

        [Multiplayer.API.SyncMethod]
        public void godforce()
        {
            if(GetSewageDumpSpot(out var spot))
            {
                PipeComp.MapComp.SewageGrid.AddAt(spot, 25f);
            }
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            if(DebugSettings.godMode)
            {
                var command_Action = new Command_Action();
                command_Action.defaultLabel = "forced sewage";
                command_Action.defaultDesc = "forced sewage";
                command_Action.action = godforce;
                yield return command_Action;
            }
        }


        public override void CompTick()
        {
            base.CompTick();
            // Without a pipe comp there is no map component to dump into, so the outlet does
            // nothing.
            if(PipeComp == null)
            {
                return;
            }

            if(parent.IsHashIntervalTick(60))
            {
                if(GetSewageDumpSpot(out var spot))
                {
                    Blocked = false;
                    if(sewageBuffer > 1f)
                    {
                        // Rounding can take slightly more or less than the buffer holds: 7.6 dumps
                        // 8 and leaves -0.4, while 7.4 dumps 7 and leaves 0.4.
                        var tospawn = Mathf.RoundToInt(sewageBuffer);
                        sewageBuffer -= tospawn;
                        PipeComp.MapComp.SewageGrid.AddAt(spot, tospawn);

                        parent.GetRoom(RegionType.Set_All)?.Notify_TerrainChanged();


                        // Returning here skips only the mote, since the sewage has already been
                        // moved.
                        if(!(parent.Position + parent.Rotation.FacingCell).ShouldSpawnMotesAt(parent.Map) || parent
                               .Map
                               .moteCounter.SaturatedLowPriority)
                        {
                            return;
                        }

                        // Pushing and popping the random state keeps the mote's random spin and
                        // velocity from advancing the game's shared random sequence.
                        Rand.PushState();
                        var moteThrown =
                            (MoteThrown)ThingMaker.MakeThing(ZenreRex.Mote_Sewage);
                        moteThrown.Scale = 2f;
                        moteThrown.rotationRate = Rand.Range(-30, 30);
                        moteThrown.exactPosition = (parent.Position + parent.Rotation.FacingCell)
                           .ToVector3Shifted();
                        moteThrown.SetVelocity(Rand.Range(0, 360),
                            Rand.Range(0.1f, 0.2f));
                        GenSpawn.Spawn(moteThrown, parent.Position + parent.Rotation.FacingCell,
                            parent.Map);
                        Rand.PopState();
                    }
                }
                else
                {
                    Blocked = true;
                }
            }
        }
    }
}
