/*
 * Defines a selectable mod option whose chosen index is stored by defName in the mod's settings
 * dictionary, and writes the chosen option's value into Val during def reference resolution.
 */
using System.Collections.Generic;
using Verse;
using Multiplayer.API;

namespace RenlaLix
{
	public class GarrerenModOptions : Def
	{

		/// <summary>
		/// With lite mode on and the addon pack inactive, logs an error and returns defaultSetting.
		/// Otherwise it returns the stored index, first storing defaultSetting for a defName not
		/// yet seen, so each option read this way ends up in the dictionary.
		/// </summary>
		public int selection
        {
            get
            {
				if(RenlaLixMod.LiteModeMasterSwitch && !ModsConfig.IsActive("Zendaza.RenlaLix." + AddonPack))
                {
					Log.Error(defName + " shouldn't be called when "  + AddonPack + " addon pack isn't installed");
					return defaultSetting;
				}
				if (RenlaLixMod.Settings.ModOptionDefValues == null)
					RenlaLixMod.Settings.ModOptionDefValues = new Dictionary<string, int>();

				if (RenlaLixMod.Settings.ModOptionDefValues.TryGetValue(defName, out var value))
					return value;
				else
					RenlaLixMod.Settings.ModOptionDefValues.Add(defName, defaultSetting);
					return RenlaLixMod.Settings.ModOptionDefValues[defName];
            }
        }
		/// <summary>
		/// Indexes options by selection; an index outside the list throws.
		/// </summary>
		public GarrerenModOption Setting
        {
            get
            {
				return options[selection];
            }
        }
		/// <summary>
		/// When the addon pack is inactive in lite mode, falls back to the default option's value
		/// without logging.
		/// </summary>
		public void ResolveSetting()
		{
			if(RenlaLixMod.LiteModeMasterSwitch && !ModsConfig.IsActive("Zendaza.RenlaLix." + AddonPack))
            {
				Val = options[defaultSetting].value;
				return;
			}
			Val = Setting.value;		
		}
		public override void ResolveReferences()
		{
			base.ResolveReferences();
			ResolveSetting();
		}

		/// <summary>
		/// Empty default gives a package id ending in "RenlaLix.".
		/// </summary>
		public string AddonPack = string.Empty;
		public bool AutoList = true;
		public bool Exper;
		public float Val;
		public int defaultSetting;
		public List<GarrerenModOption> options;
		public string tip;
	}
}
