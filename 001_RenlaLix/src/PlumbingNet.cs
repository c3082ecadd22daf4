/*
 * A connected set of pipes. The lists of sewage handlers and water towers are rebuilt from the
 * pipes' things on every read. Every 60 game ticks, it takes the first unblocked outlet and moves
 * sewage into it from each tank that is ready to empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class PlumbingNet
    {
        public MapComponent_Hygiene MapComp;
        public List<CompPipe> Pipes = new List<CompPipe>();

        public List<CompSewageHandler> Sewers => Pipes.SelectMany(p => p.parent.GetComps<CompSewageHandler>()).ToList();

        public List<CompWaterStorage> WaterTowers => Pipes.SelectMany(p => p.parent.GetComps<CompWaterStorage>()).ToList();

        public bool HasFilter => Pipes.Any(p => p.parent.GetComp<CompWaterFiltration>() != null);

        public void Tick()
        {
            if (Find.TickManager.TicksGame % 60 != 0)
            {
                return;
            }

            var outlet = Sewers.OfType<CompSewageOutlet>().FirstOrDefault(x => !x.Blocked);
            if (outlet == null)
            {
                return;
            }

            foreach (var tank in Sewers.OfType<CompSepticTank>().Where(x => x.EmptyNow))
            {
                // Each move is at most 25, leaves PcntToEmpty of the tank's capacity behind, and
                // fits the outlet's free space. Example: a tank of capacity 100 holding 60 at 0.2,
                // with 30 space free, moves min(25, 40, 30) = 25.
                var amount = Mathf.Min(25f, Mathf.Min(tank.sewageBuffer - tank.PcntToEmpty * tank.Props.capacity,
                    outlet.Props.capacity - outlet.sewageBuffer));
                tank.sewageBuffer -= amount;
                outlet.sewageBuffer += amount;
            }
        }
    }
}
