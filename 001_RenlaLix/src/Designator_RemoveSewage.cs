/*
 * Designates map cells for sewage clean-up with a rectangle drag. CanDesignateCell filters each
 * dragged cell, and DesignateSingleCell places a RemoveSewageDes designation on the cell itself
 * rather than on a thing. Whether a cell qualifies depends on the hygiene sewage grid read through
 * DubUtils.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace RenlaLix
{
	public class Designator_RemoveSewage : Designator
	{
        public Designator_RemoveSewage()
        {
            defaultLabel = "RemoveSewage".Translate();
            defaultDesc = "RemoveSewageDesc".Translate();
            icon = ContentFinder<Texture2D>.Get("DBH/Things/Resource/BurnBarrel");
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
        /// Highlights only the dragged cells that CanDesignateCell accepts.
        /// </summary>
        public override void RenderHighlight(List<IntVec3> dragCells)
        {
            DesignatorUtility.RenderHighlightOverSelectableCells(this, dragCells);
        }

        public override AcceptanceReport CanDesignateCell(IntVec3 c)
        {
            if (!c.InBounds(base.Map))
            {
                return false;
            }
            // Fog blocks the cell here even in god mode.
            if (c.Fogged(base.Map))
            {
                return false;
            }
            // A cell that is already designated is refused, so repeated drags add no duplicate.
            if (base.Map.designationManager.DesignationAt(c, DubDef.RemoveSewageDes) != null)
            {
                return false;
            }
            // The only rejection that carries a reason, shown as a translated message.
            if (c.InNoBuildEdgeArea(base.Map))
            {
                return "TooCloseToMapEdge".Translate();
            }
            Building edifice = c.GetEdifice(base.Map);
            // A full-fill, impassable edifice on the cell blocks it.
            if (edifice != null && edifice.def.Fillage == FillCategory.Full && edifice.def.passability == Traversability.Impassable)
            {
                return false;
            }
            // Cells whose sewage value is at or below zero have nothing to remove and are refused.
            if (DubUtils.Hygiene(base.Map).SewageGrid.ValueAt(c) <= 0)
            {
                return false;
            }
            return AcceptanceReport.WasAccepted;
        }

        public override void DesignateSingleCell(IntVec3 c)
        {
            base.Map.designationManager.AddDesignation(new Designation(c, DubDef.RemoveSewageDes));
        }

        public override void SelectedUpdate()
        {
            GenUI.RenderMouseoverBracket();
        }
	}
}
