/*
 * A pipe comp that, on spawn, caches the map's hygiene component and registers with it, and
 * deregisters on despawn. Each registration rebuilds the nets of its mode, which is how pipeNet
 * gets set. Its mode comes from CompProperties_Pipe.
 */
using Verse;

namespace RenlaLix
{
    public class CompPipe : ThingComp
    {
        public MapComponent_Hygiene MapComp;
        public PlumbingNet pipeNet;

        public PipeType mode => ((CompProperties_Pipe)props).mode;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            MapComp = DubUtils.Hygiene(parent.Map);
            MapComp.RegisterPipe(this);
        }

        public override void PostDeSpawn(Map map)
        {
            base.PostDeSpawn(map);
            MapComp.DeregisterPipe(this);
        }
    }
}
