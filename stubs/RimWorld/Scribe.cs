// Stand-in for RimWorld's saving (Assembly-CSharp): Scribe runs ExposeData in each mode against an XML tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
	public interface IExposable { void ExposeData(); }
	public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }
	public enum LookMode { Undefined, Value, Deep, Reference }

	public static class Scribe
	{
		public static LoadSaveMode mode;
		public static XElement curNode;

		public static string SaveToString(IExposable obj)
		{
			curNode = new XElement("saveable");
			mode = LoadSaveMode.Saving;
			obj.ExposeData();
			mode = LoadSaveMode.Inactive;
			return curNode.ToString();
		}

		/// <summary>Loads into the given object, running its ExposeData once in each loading mode.</summary>
		public static void LoadFromString(IExposable obj, string xml)
		{
			foreach (var m in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
			{
				curNode = XElement.Parse(xml);
				mode = m;
				obj.ExposeData();
			}
			mode = LoadSaveMode.Inactive;
		}

		public static void Within(string label, Action action)
		{
			var parent = curNode;
			curNode = mode == LoadSaveMode.Saving ? new XElement(label) : parent.Element(label);
			if (mode == LoadSaveMode.Saving) parent.Add(curNode);
			if (curNode != null) action();
			curNode = parent;
		}
	}

	public static class Scribe_Values
	{
		public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
		{
			if (Scribe.mode == LoadSaveMode.Saving && (forceSave || !Equals(value, defaultValue)))
			{
				Scribe.curNode.Add(new XElement(label, ParseHelper.ToString(value)));
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				var node = Scribe.curNode.Element(label);
				value = node == null ? defaultValue : (T)ParseHelper.FromString(node.Value, typeof(T));
			}
		}
	}

	public static class Scribe_Deep
	{
		public static void Look<T>(ref T target, string label, params object[] ctorArgs) where T : IExposable
		{
			if (Scribe.mode == LoadSaveMode.LoadingVars) target = Scribe.curNode.Element(label) == null ? default : (T)Activator.CreateInstance(typeof(T), ctorArgs);
			var obj = target;
			if (obj != null) Scribe.Within(label, obj.ExposeData);
		}
	}

	public static class Scribe_Collections
	{
		/// <summary>
		/// keyLookMode and valueLookMode are ignored here, and keys and values are always written
		/// as text in li pairs. RimWorld instead chooses value, deep or reference saving by these
		/// modes and writes keys and values as two separate lists.
		/// </summary>
		public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
		{
			if (Scribe.mode == LoadSaveMode.Saving && dict != null)
			{
				Scribe.curNode.Add(new XElement(label, dict.Select(p => new XElement("li", new XElement("key", ParseHelper.ToString(p.Key)), new XElement("value", ParseHelper.ToString(p.Value))))));
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				dict = Scribe.curNode.Element(label)?.Elements("li").ToDictionary(li => (K)ParseHelper.FromString(li.Element("key").Value, typeof(K)), li => (V)ParseHelper.FromString(li.Element("value").Value, typeof(V)));
			}
		}
	}

	public static class MapExposeUtility
	{
		/// <summary>Saves one ushort a cell, as the bytes of the whole grid in base64.</summary>
		public static void ExposeUshort(Map map, Func<IntVec3, ushort> shortReader, Action<IntVec3, ushort> shortWriter, string label)
		{
			var cells = Enumerable.Range(0, map.cellIndices.NumGridCells).Select(map.cellIndices.IndexToCell).ToList();
			if (Scribe.mode == LoadSaveMode.Saving)
			{
				Scribe.curNode.Add(new XElement(label, Convert.ToBase64String(cells.SelectMany(c => BitConverter.GetBytes(shortReader(c))).ToArray())));
			}
			else if (Scribe.mode == LoadSaveMode.LoadingVars)
			{
				var bytes = Convert.FromBase64String(Scribe.curNode.Element(label).Value);
				for (var i = 0; i < cells.Count; i++) shortWriter(cells[i], BitConverter.ToUInt16(bytes, i * 2));
			}
		}
	}
}
