/*
 * Mod entry point: the constructor records which addon packs are active, applies Harmony patches,
 * loads settings and starts multiplayer support. The settings window and the save hook both go
 * through the shared Settings object.
 */
extern alias MultiplayerAPI;

using System;
using System.Linq;
using Verse;
using RimWorld;
using Verse.AI;
using UnityEngine;
using HarmonyLib;

using Multiplayer.API;
using MultiplayerLoader;

namespace RenlaLix
{
	public class RenlaLixMod : Mod
	{
		public const int StartDate = 6215;

		public static Settings Settings;
		public static Harmony harmony;
		public static bool LiteModeMasterSwitch;
		public static bool Thirst_Active;
		public static bool Fertilizer_Active;
		public static bool Plumbing_Active;
		public static bool CentralHeating_Active;

		/// <summary>
		/// Case-insensitive substring match, so "Zendaza.RenlaLix.Thirst" also matches longer ids
		/// that contain it.
		/// </summary>
		public static bool ModActive(string id)
		{
			foreach (var x in ModsConfig.activeModsHashSet)
			{
				if (x.ToLower().Contains(id.ToLower()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The pack flags are set before patching and before settings load. A failure while logging
		/// or saving the version string is ignored, and startup continues.
		/// </summary>
		public RenlaLixMod(ModContentPack content) : base(content)
		{
			LiteModeMasterSwitch = ModActive("Zendaza.RenlaLix.Lite");
			Thirst_Active        = ModActive("Zendaza.RenlaLix.Thirst");
			Fertilizer_Active    = ModActive("Zendaza.RenlaLix.Fertilizer");
			Plumbing_Active      = ModActive("Zendaza.RenlaLix.Plumbing");
			CentralHeating_Active= ModActive("Zendaza.RenlaLix.CentralHeating");

			harmony = new Harmony("Zendaza.RenlaLix");
			harmony.PatchAll();

			Settings = GetSettings<Settings>();

			try
			{
				string version = this.Content.PackageId + " 3.0.2100";
				Log.Message(version);
				Settings.LastVersion = version;
				Settings.Write();
			}
			catch (Exception)
			{

			}

			MP_Util.Bootup(harmony);
		}

		/// <summary>
		/// After saving, the settings are re-resolved. When a game is running, every pawn on every
		/// map re-evaluates its needs, so a need turned on or off takes effect without reloading.
		/// </summary>
		public override void WriteSettings()
		{
			base.WriteSettings();
			Settings.ResolveSettings();
			if (Current.ProgramState == ProgramState.Playing)
            {
				foreach(var map in Current.Game.Maps)
                {
					foreach(var pawn in map.mapPawns.AllPawns)
                    {
						pawn.needs.AddOrRemoveNeedsAsAppropriate();
                    }
                }

            }
		}

		public override string SettingsCategory()
		{
			return "RenlaLix";
		}
		

		public override void DoSettingsWindowContents(Rect canvas)
		{
			Settings.DoWindowContents(canvas);
		}
	}


}
