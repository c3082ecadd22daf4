// Stand-in for RimWorld's small utilities, incidents and letters (Assembly-CSharp).
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Verse
{
	public static class Rand
	{
		private static uint state = 42;
		private static readonly Stack<uint> states = new Stack<uint>();
		public static void PushState() => states.Push(state);
		public static void PopState() => state = states.Pop();

		public static float Value
		{
			get
			{
				state ^= state << 13;
				state ^= state >> 17;
				state ^= state << 5;
				return (state % 1000000) / 1000000f;
			}
		}

		public static float Range(float min, float max) => min + Value * (max - min);
		public static int Range(int min, int max) => max <= min ? min : min + (int)(Value * (max - min));
		public static bool Chance(float chance) => Value < chance;
	}

	public static class GenCollection
	{
		public static bool NullOrEmpty<T>(this IEnumerable<T> list) => list == null || !list.Any();
		public static T RandomElement<T>(this IEnumerable<T> source) { var list = source.ToList(); return list[Rand.Range(0, list.Count)]; }
		public static IEnumerable<T> InRandomOrder<T>(this IEnumerable<T> source) => source.OrderBy(x => Rand.Value).ToList();
		public static V TryGetValue<K, V>(this Dictionary<K, V> dict, K key, V fallback = default) => dict.TryGetValue(key, out var v) ? v : fallback;

		public static bool TryRandomElement<T>(this IEnumerable<T> source, out T result)
		{
			var list = source.ToList();
			result = list.Count == 0 ? default : list.RandomElement();
			return list.Count > 0;
		}
	}

	public static class GenText
	{
		public static string ToStringPercent(this float f, string format) => (f * 100f).ToString(format) + "%";
		public static string TrimEndNewlines(this string s) => s.TrimEnd('\r', '\n');
	}

	public static class GenMath
	{
		public static float LerpDoubleClamped(float inFrom, float inTo, float outFrom, float outTo, float x) => outFrom + (outTo - outFrom) * UnityEngine.Mathf.InverseLerp(inFrom, inTo, x);
	}

	public static class GenDate { public const int TicksPerDay = 60000; }
	public static class DebugSettings { public static bool godMode; }

	public class Letter { public string label, text; public Thing lookTarget; }

	public class LetterStack
	{
		public List<Letter> letters = new List<Letter>();
		public void ReceiveLetter(string label, string text, Thing lookTarget) => letters.Add(new Letter { label = label, text = text, lookTarget = lookTarget });
	}
}

namespace RimWorld
{
	public class IncidentParms { public object target; }

	public class IncidentWorker
	{
		public IncidentDef def;
		public virtual bool CanFireNowSub(IncidentParms parms) => true;
		public virtual bool TryExecuteWorker(IncidentParms parms) => false;
		/// <summary>
		/// Only the subclass hook is asked here; RimWorld's CanFireNow also applies its own general
		/// checks first.
		/// </summary>
		public bool CanFireNow(IncidentParms parms) => CanFireNowSub(parms);
		public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);
		public void SendStandardLetter(IncidentParms parms, Thing lookTarget) => Find.LetterStack.ReceiveLetter(def.letterLabel, def.letterText, lookTarget);
		public IncidentWorker SetDef(IncidentDef def) { this.def = def; return this; }
	}
}

namespace RimWorld.Planet
{
	public struct GlobalTargetInfo
	{
		public Thing Thing;
		public static implicit operator GlobalTargetInfo(Thing t) => new GlobalTargetInfo { Thing = t };
	}
}
