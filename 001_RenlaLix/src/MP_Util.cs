/*
 * Registers this assembly with the multiplayer API, and does so only when that API reports
 * multiplayer as enabled.
 */
using HarmonyLib;
using Multiplayer.API;

namespace MultiplayerLoader
{
    public static class MP_Util
    {
        public static void Bootup(Harmony harmony)
        {
            if (MP.enabled)
            {
                MP.RegisterAll(typeof(MP_Util).Assembly);
            }
        }
    }
}
