/*
 * Lets the player mark plumbing for removal by pipe kind. Choosing the tool opens a two-entry menu
 * that sets RemovalMode. Each dragged cell is then checked through TopDeconstructibleInCell, which
 * tries things from the highest altitude layer down against CanDesignateThing. An accepted pipe
 * gets the standard Deconstruct designation, so the removal itself is ordinary deconstruction
 * work. RemovalMode is the state shared between the menu and every later check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using UnityEngine;

namespace RenlaLix
{
    public class Designator_RemovePlumbing : Designator
    {
        /// <summary>
        /// Pipe kind the current drag removes. The menu in ProcessInput sets it, and
        /// CanDesignateThing compares each pipe's mode against it.
        /// </summary>
        public PipeType RemovalMode;

        public Designator_RemovePlumbing()
        {
            defaultLabel = "DesignatorRemovePlumbing".Translate();
            defaultDesc = "DesignatorRemovePlumbingDesc".Translate();
            icon = ContentFinder<Texture2D>.Get("DBH/UI/RemovePlumbing");
            useMouseIcon = true;
            soundDragSustain = SoundDefOf.Designate_DragStandard;
            soundDragChanged = SoundDefOf.Designate_DragStandard_Changed;
            soundSucceeded = SoundDefOf.Designate_SmoothSurface;
            hotKey = KeyBindingDefOf.Misc1;
        }

        public override int DraggableDimensions
        {
            get
            {
                return 2;
            }
        }

        public override bool DragDrawMeasurements
        {
            get
            {
                return true;
            }
        }

        public override bool Visible
        {
            get
            {
                if (Settings.LiteMode)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Instead of activating at once, shows a menu. Only picking an entry sets RemovalMode and
        /// then runs the base input handling, so dismissing the menu skips that handling.
        /// </summary>
        public override void ProcessInput(Event ev)
        {
            if (!base.CheckCanInteract())
            {
                return;
            }

            List<FloatMenuOption> options = new List<FloatMenuOption>();
            options.Add(new FloatMenuOption("RemovePlumbing".Translate(), delegate
            {
                this.RemovalMode = PipeType.Sewage;
                base.ProcessInput(ev);
            }));
            options.Add(new FloatMenuOption("RemoveAirCon".Translate(), delegate
            {
                this.RemovalMode = PipeType.Air;
                base.ProcessInput(ev);
            }));
            Find.WindowStack.Add(new FloatMenu(options));
        }

        /// <summary>
        /// A cell passes when it is inside the map, unfogged (god mode ignores fog) and holds at
        /// least one thing that CanDesignateThing accepts for the current RemovalMode.
        /// </summary>
        public override AcceptanceReport CanDesignateCell(IntVec3 c)
        {
            if (!c.InBounds(base.Map))
            {
                return false;
            }
            if (!DebugSettings.godMode && c.Fogged(base.Map))
            {
                return false;
            }
            if (this.TopDeconstructibleInCell(c) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Precondition: CanDesignateCell accepted loc, so the same search finds a thing again
        /// here.
        /// </summary>
        public override void DesignateSingleCell(IntVec3 loc)
        {
            this.DesignateThing(this.TopDeconstructibleInCell(loc));
        }

        private Thing TopDeconstructibleInCell(IntVec3 loc)
        {
            // Sorted by altitude layer, highest first, so when several things share the cell the
            // topmost acceptable one is chosen. Returns null when none passes.
            foreach (Thing current in from t in base.Map.thingGrid.ThingsAt(loc)
                                      orderby t.def.altitudeLayer descending
                                      select t)
            {
                if (this.CanDesignateThing(current).Accepted)
                {
                    return current;
                }
            }
            return null;
        }

        public override AcceptanceReport CanDesignateThing(Thing t)
        {
            Building building = t as Building;
            if (building == null)
            {
                return false;
            }
            if (building.def.category != ThingCategory.Building)
            {
                return false;
            }
            // Outside god mode, a building the player does not own must be unowned and claimable
            // by the player.
            if (!DebugSettings.godMode && building.Faction != Faction.OfPlayer)
            {
                if (building.Faction != null)
                {
                    return false;
                }
                if (!building.ClaimableBy(Faction.OfPlayer))
                {
                    return false;
                }
            }
            // Things already marked for deconstruction or uninstall are refused, so dragging over
            // them again adds no duplicate designation.
            if (base.Map.designationManager.DesignationOn(t, DesignationDefOf.Deconstruct) != null)
            {
                return false;
            }
            if (base.Map.designationManager.DesignationOn(t, DesignationDefOf.Uninstall) != null)
            {
                return false;
            }
            var other = t as Building_Pipe;
            // Only Building_Pipe instances whose pipe mode equals RemovalMode pass. Any other
            // building is refused here even after passing the checks above.
            if (other != null && other.pipe.mode == RemovalMode) return true;
            return false;
        }

        public override void DesignateThing(Thing t)
        {
            base.Map.designationManager.AddDesignation(new Designation(t, DesignationDefOf.Deconstruct));
        }

        public override void SelectedUpdate()
        {
            GenUI.RenderMouseoverBracket();
        }
    }
}
