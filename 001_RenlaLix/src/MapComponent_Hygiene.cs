/*
 * Per-map hygiene state: a sewage grid, an irrigation grid and the plumbing nets built from
 * registered pipes. Pipes register on spawn and deregister on despawn, and each change rebuilds
 * every net of that pipe's mode from scratch. Every map tick, each net is ticked. Only the grids
 * are saved; the nets come back when pipes re-register as they spawn after a load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class MapComponent_Hygiene : MapComponent
    {
        public GridLayer IrrigationGrid;
        public List<PlumbingNet> PipeNets = new List<PlumbingNet>();
        public GridLayer SewageGrid;
        private readonly List<CompPipe> pipes = new List<CompPipe>();

        public MapComponent_Hygiene(Map map) : base(map)
        {
            SewageGrid = new GridLayer(map, new Color(0.5f, 0.35f, 0.1f));
            IrrigationGrid = new GridLayer(map, new Color(0.2f, 0.5f, 1f));
        }

        public bool CanHaveSewage(IntVec3 c)
        {
            // A cell with no edifice passes, because the null-conditional yields null and null is
            // not Impassable.
            return c.InBounds(map) && c.GetEdifice(map)?.def.passability != Traversability.Impassable;
        }

        public void RegisterPipe(CompPipe pipe)
        {
            pipes.Add(pipe);
            RebuildNets(pipe.mode);
        }

        public void DeregisterPipe(CompPipe pipe)
        {
            pipes.Remove(pipe);
            RebuildNets(pipe.mode);
        }

        private void RebuildNets(PipeType mode)
        {
            // Each net holds its start pipe first, so Pipes[0] always exists and gives the net's
            // mode.
            PipeNets.RemoveAll(x => x.Pipes[0].mode == mode);
            var ofMode = pipes.Where(x => x.mode == mode).ToList();
            var byCell = ofMode.SelectMany(p => p.parent.OccupiedRect().Cells, (p, c) => new { p, c }).ToLookup(x => x.c, x => x.p);
            // Clearing pipeNet lets null mark a pipe as unvisited; Where below is lazy, so pipes
            // claimed by earlier fills are skipped.
            ofMode.ForEach(x => x.pipeNet = null);
            foreach (var start in ofMode.Where(x => x.pipeNet == null))
            {
                var net = new PlumbingNet { MapComp = this };
                start.pipeNet = net;
                net.Pipes.Add(start);
                // Flood fill: pipes link through a shared or cardinally adjacent cell.
                for (var i = 0; i < net.Pipes.Count; i++)
                {
                    // Distinct stops a pipe reached from several cells from being added twice.
                    // Example: pipes at (21,20), (22,20) and (23,21) do not all join, because
                    // (23,21) touches (22,20) only diagonally.
                    var linked = net.Pipes[i].parent.OccupiedRect().Cells
                        .SelectMany(c => GenAdj.CardinalDirections.Select(d => c + d).Concat(new[] { c }))
                        .SelectMany(c => byCell[c])
                        .Where(x => x.pipeNet == null).Distinct().ToList();
                    linked.ForEach(x => x.pipeNet = net);
                    net.Pipes.AddRange(linked);
                }

                PipeNets.Add(net);
            }
        }

        public override void MapComponentTick()
        {
            foreach (var net in PipeNets)
            {
                net.Tick();
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            // On load, the map and the colour of the grid built in the constructor are passed as
            // the GridLayer constructor's arguments.
            Scribe_Deep.Look(ref SewageGrid, "SewageGrid", map, SewageGrid.GridColour);
            Scribe_Deep.Look(ref IrrigationGrid, "IrrigationGrid", map, IrrigationGrid.GridColour);
        }
    }
}
