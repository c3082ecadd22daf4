/*
 * Stores water for a thing. The WaterStorage setter caps the amount at the props' WaterStorageCap.
 * With Auto set, every Tickrate ticks it adds AutoGenRate through that setter. The stored amount
 * and WaterQuality are both saved.
 */
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class CompProperties_WaterStorage : CompProperties
    {
        public bool Auto;
        public float AutoGenRate;
        public int Tickrate;
        public float WaterStorageCap;

        public CompProperties_WaterStorage()
        {
            compClass = typeof(CompWaterStorage);
        }
    }

    public class CompWaterStorage : ThingComp
    {
        public ContaminationLevel WaterQuality;
        private float waterStorage;

        public CompProperties_WaterStorage Props => (CompProperties_WaterStorage)props;

        public float WaterStorage
        {
            get => waterStorage;
            // Only the top is capped: with a cap of 1000, storing 990 and adding 25 gives 1000.
            // Values below zero pass unchanged.
            set => waterStorage = Mathf.Min(value, Props.WaterStorageCap);
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref waterStorage, "WaterStorage");
            Scribe_Values.Look(ref WaterQuality, "WaterQuality");
        }

        public override void CompTick()
        {
            base.CompTick();
            if (Props.Auto && parent.IsHashIntervalTick(Props.Tickrate))
            {
                WaterStorage += Props.AutoGenRate;
            }
        }
    }
}
