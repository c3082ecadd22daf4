// Stand-in for the multiplayer mod's API (0MultiplayerAPI): multiplayer is never enabled here.
using System;
using System.Reflection;

namespace Multiplayer.API
{
	public static class MP
	{
		public static bool enabled => false;
		public static void RegisterAll(Assembly assembly) { }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class SyncMethodAttribute : Attribute { }
}
