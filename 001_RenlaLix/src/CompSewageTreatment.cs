/*
 * A treatment plant version of the septic tank that adds visuals. It draws a sewage overlay whose
 * opacity follows the fill fraction, plus a platform that turns while the plant is working. The
 * platform angle is saved, so the rotation resumes where it left off.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class CompSewageTreatment : CompSepticTank
    {
        public float platformRot;

        public override void PostDraw()
        {
            base.PostDraw();
            // Gives 0 when empty and 1 at capacity; for example, 2500 of 10000 draws the 5x5
            // overlay at 25% opacity.
            var value = Mathf.InverseLerp(0f, Props.capacity, sewageBuffer);
            var mat = FadedMaterialPool.FadedVersionOf(GraphicsCache.sewageProcFilth, value);
            var matrix = default(Matrix4x4);
            matrix.SetTRS(parent.DrawPos + new Vector3(0f, 0.5f, 0f), Quaternion.identity,
                new Vector3(5f, 1f, 5f));
            Graphics.DrawMesh(MeshPool.plane10, matrix, mat, 0);
            GraphicsCache.sewageProcPlatform.Draw(parent.DrawPos + new Vector3(0f, 1f, 0f),
                parent.Rotation, parent, platformRot);
        }


        public override void CompTick()
        {
            base.CompTick();

            if(WorkingNow)
            {
                // At 0.05 degrees per tick, a full turn takes 7200 ticks.
                platformRot += 0.05f;
                if(platformRot > 360f)
                {
                    platformRot = 0f;
                }
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref platformRot, "platformRot");
        }
    }
}
