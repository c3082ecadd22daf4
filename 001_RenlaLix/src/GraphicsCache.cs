/*
 * A sewage treatment material and a 5 by 5 platform graphic, built once when the startup attribute
 * runs the class constructor.
 */
using UnityEngine;
using Verse;

namespace RenlaLix
{
    [StaticConstructorOnStartup]
    public static class GraphicsCache
    {
        public static readonly Material sewageProcFilth = MaterialPool.MatFrom("DBH/Things/Building/SewageTreatmentFilth");

        public static readonly Graphic sewageProcPlatform = GraphicDatabase.Get<Graphic_Single>(
            "DBH/Things/Building/SewageTreatmentPlatform", ShaderDatabase.Cutout, new Vector2(5f, 5f), Color.white);
    }
}
