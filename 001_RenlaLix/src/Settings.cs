/*
 * Mod settings: feature and link toggles, plus a map from option def names to chosen option
 * indexes. Everything is saved under its field name, and the toggles default to true.
 * DoWindowContents draws one checkbox per toggle, then a button for each listed option def; the
 * button opens a menu of that def's options, and picking one stores its index under the def's
 * name. ResolveSettings calls ResolveSetting on every option def.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RenlaLix
{
    public class Settings : ModSettings
    {
        public string LastVersion;
        public Dictionary<string, int> ModOptionDefValues = new Dictionary<string, int>();
        public bool QualityComps = true;
        public bool RimefellerLink = true;
        public bool sosLink = true;
        public bool RimatomicsLink = true;
        public bool Hydroponics = true;
        public bool PassiveWaterCoolers = true;

        /// <summary>
        /// A static switch on the mod class, so every Settings instance reads the same value.
        /// </summary>
        public static bool LiteMode => RenlaLixMod.LiteModeMasterSwitch;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref LastVersion, "LastVersion");
            // Both the keys and the values are saved as plain values.
            Scribe_Collections.Look(ref ModOptionDefValues, "ModOptionDefValues", LookMode.Value, LookMode.Value);
            Scribe_Values.Look(ref QualityComps, "QualityComps", true);
            Scribe_Values.Look(ref RimefellerLink, "RimefellerLink", true);
            Scribe_Values.Look(ref sosLink, "sosLink", true);
            Scribe_Values.Look(ref RimatomicsLink, "RimatomicsLink", true);
            Scribe_Values.Look(ref Hydroponics, "Hydroponics", true);
            Scribe_Values.Look(ref PassiveWaterCoolers, "PassiveWaterCoolers", true);
        }

        public void ResolveSettings()
        {
            foreach (var def in DefDatabase<GarrerenModOptions>.AllDefs)
            {
                def.ResolveSetting();
            }
        }

        public void DoWindowContents(Rect canvas)
        {
            var listing = new Listing_Standard();
            listing.Begin(canvas);
            listing.CheckboxLabeled("QualityComps".Translate(), ref QualityComps);
            listing.CheckboxLabeled("RimefellerLink".Translate(), ref RimefellerLink);
            listing.CheckboxLabeled("sosLink".Translate(), ref sosLink);
            listing.CheckboxLabeled("RimatomicsLink".Translate(), ref RimatomicsLink);
            listing.CheckboxLabeled("Hydroponics".Translate(), ref Hydroponics);
            listing.CheckboxLabeled("PassiveWaterCoolers".Translate(), ref PassiveWaterCoolers);
            // Lists only defs with AutoList set. In lite mode, it also requires the package made
            // of a fixed prefix plus the def's AddonPack to be active.
            foreach (var def in DefDatabase<GarrerenModOptions>.AllDefs.Where(x => x.AutoList && (!LiteMode || ModsConfig.IsActive("Zendaza.RenlaLix." + x.AddonPack))))
            {
                if (listing.ButtonTextLabeled(def.label, def.Setting.label, tooltip: def.tip))
                {
                    var options = new List<FloatMenuOption>();
                    for (var i = 0; i < def.options.Count; i++)
                    {
                        // index copies i so that each closure stores its own option's position,
                        // not the loop's final count.
                        var index = i;
                        options.Add(new FloatMenuOption(def.options[i].label, () => RenlaLixMod.Settings.ModOptionDefValues[def.defName] = index));
                    }

                    Find.WindowStack.Add(new FloatMenu(options));
                }
            }

            listing.End();
        }
    }
}
