/*
 * Opens a slider that sets the drain threshold of septic tanks, then applies the chosen level to
 * every tank in its list. When several tanks are selected, InheritInteractionsFrom adds the other
 * commands' tanks to that list, so one slider can set all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    [StaticConstructorOnStartup]
    public class Command_SetTargetDrainLevel : Command
    {
        public CompSepticTank tank;
        private List<CompSepticTank> tanks;

        public override void ProcessInput(Event ev)
        {
            string TextGetter(int x)
            {
                return "SetTargetFuelLevel".Translate(x);
            }

            base.ProcessInput(ev);
            if(tanks == null)
            {
                tanks = new List<CompSepticTank>();
            }

            // The own tank is added only if it is not already there, since the merge step may have
            // filled the list with tanks from other commands.
            if(!tanks.Contains(tank))
            {
                tanks.Add(this.tank);
            }

            // The slider runs from 10 to 100 and starts at this tank's current level. Picking 45
            // calls SetPcntToEmpty(0.45) on each listed tank.
            var window = new Dialog_Slider(TextGetter, 10, 100, delegate(int value)
            {
                for(var i = 0; i < tanks.Count; i++)
                {
                    tanks[i].SetPcntToEmpty(value / 100f);
                }
            }, (int)(tank.PcntToEmpty * 100f));
            Find.WindowStack.Add(window);
        }

        public override bool InheritInteractionsFrom(Gizmo other)
        {
            if(tanks == null)
            {
                tanks = new List<CompSepticTank>();
            }

            tanks.Add(((Command_SetTargetDrainLevel)other).tank);
            return false;
        }
    }
}
