// Stand-in for the game's mod loading (Assembly-CSharp): reads mod folders as the game does, loads their
// assemblies, constructs their Mod classes, reads Defs and Keyed XML by reflection, binds [DefOf] classes,
// resolves references and runs [StaticConstructorOnStartup] constructors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
	[AttributeUsage(AttributeTargets.Class)]
	public class StaticConstructorOnStartup : Attribute { }

	public class ModContentPack
	{
		public string RootDir, PackageId, Name;
		public List<Assembly> assemblies = new List<Assembly>();
		public List<Def> defs = new List<Def>();
		public string FolderName => Path.GetFileName(RootDir);
		public IEnumerable<Def> AllDefs => defs;
	}

	public abstract class Mod
	{
		public ModContentPack intContent;
		public ModSettings modSettings;
		public ModContentPack Content => intContent;
		public Mod(ModContentPack content) { intContent = content; }

		public T GetSettings<T>() where T : ModSettings, new()
		{
			if (modSettings == null)
			{
				modSettings = new T { Mod = this };
				if (File.Exists(modSettings.FilePath)) Scribe.LoadFromString(modSettings, File.ReadAllText(modSettings.FilePath));
			}
			return (T)modSettings;
		}

		public virtual void WriteSettings() => modSettings?.Write();
		public virtual string SettingsCategory() => "";
		public virtual void DoSettingsWindowContents(Rect inRect) { }
	}

	public abstract class ModSettings : IExposable
	{
		public Mod Mod;
		public string FilePath => Path.Combine(LoadedModManager.ConfigFolderPath, $"Mod_{Mod.Content.FolderName}_{Mod.GetType().Name}.xml");
		public virtual void ExposeData() { }

		public void Write()
		{
			Directory.CreateDirectory(LoadedModManager.ConfigFolderPath);
			File.WriteAllText(FilePath, Scribe.SaveToString(this));
		}
	}

	public static class ModsConfig
	{
		public static HashSet<string> activeModsHashSet = new HashSet<string>();
		public static bool IsActive(string id) => activeModsHashSet.Contains(id.ToLower());
	}

	public static class ModLister
	{
		public static bool HasActiveModWithName(string name) => LoadedModManager.RunningMods.Any(m => m.Name == name);
	}

	public static class LanguageDatabase
	{
		public static Dictionary<string, string> keyed = new Dictionary<string, string>();
	}

	public static class Translator
	{
		public static string Translate(this string key, params object[] args) => LanguageDatabase.keyed.TryGetValue(key, out var text) ? string.Format(text, args) : key;
	}

	public static class LoadedModManager
	{
		/// <summary>
		/// Settings files go under the system temp folder in this stub, not under RimWorld's own
		/// config folder.
		/// </summary>
		public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "RimWorldStandIn", "Config");
		public static List<ModContentPack> RunningMods = new List<ModContentPack>();
		public static List<Mod> ModHandles = new List<Mod>();
		private static readonly List<Action> crossRefs = new List<Action>();

		/// <summary>Loads the game's own defs and then each mod folder, in order, as the game does at start.</summary>
		public static void LoadAllActiveMods(params string[] modFolders)
		{
			var core = new ModContentPack { RootDir = "Core", PackageId = "ludeon.rimworld", Name = "Core" };
			RunningMods.Add(core);
			using (var stream = typeof(Def).Assembly.GetManifestResourceStream("Core.xml"))
			{
				LoadDefs(core, XDocument.Load(stream));
			}
			var packs = new List<ModContentPack>();
			foreach (var folder in modFolders)
			{
				var about = XDocument.Load(Path.Combine(folder, "About", "About.xml")).Root;
				var pack = new ModContentPack { RootDir = Path.GetFullPath(folder), PackageId = about.Element("packageId").Value, Name = about.Element("name").Value };
				RunningMods.Add(pack);
				packs.Add(pack);
				ModsConfig.activeModsHashSet.Add(pack.PackageId.ToLower());
			}
			foreach (var pack in packs)
			{
				var dir = Path.Combine(pack.RootDir, "Assemblies");
				foreach (var file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.dll") : new string[0])
				{
					var name = AssemblyName.GetAssemblyName(file).Name;
					pack.assemblies.Add(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file));
				}
			}
			foreach (var pack in packs)
			{
				foreach (var type in pack.assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(Mod).IsAssignableFrom(t) && !t.IsAbstract))
				{
					ModHandles.Add((Mod)Activator.CreateInstance(type, pack));
				}
			}
			foreach (var pack in packs)
			{
				foreach (var file in FilesIn(pack, "Defs")) LoadDefs(pack, XDocument.Load(file));
				foreach (var file in FilesIn(pack, Path.Combine("Languages", "English", "Keyed")))
				{
					foreach (var el in XDocument.Load(file).Root.Elements()) LanguageDatabase.keyed[el.Name.LocalName] = el.Value;
				}
			}
			crossRefs.ForEach(a => a());
			crossRefs.Clear();
			var types = AllTypes().ToList();
			foreach (var type in types.Where(t => t.IsDefined(typeof(DefOf), false)))
			{
				foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					var def = FindDef(field.FieldType, field.Name);
					if (def == null) Log.Error($"Failed to find {field.FieldType.Name} named {field.Name} for {type.Name}");
					field.SetValue(null, def);
				}
			}
			foreach (var def in RunningMods.SelectMany(m => m.defs).ToList()) def.ResolveReferences();
			foreach (var type in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
			{
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			}
		}

		private static IEnumerable<string> FilesIn(ModContentPack pack, string sub)
		{
			var dir = Path.Combine(pack.RootDir, sub);
			return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f) : Enumerable.Empty<string>();
		}

		private static IEnumerable<Type> AllTypes() => new[] { typeof(Def).Assembly }.Concat(RunningMods.SelectMany(m => m.assemblies)).Distinct().SelectMany(a => a.GetTypes());

		public static Def FindDef(Type type, string defName) => RunningMods.SelectMany(m => m.defs).LastOrDefault(d => d.defName == defName && type.IsInstanceOfType(d));

		public static Type DatabaseType(Type type) => type.BaseType == typeof(Def) ? type : DatabaseType(type.BaseType);

		private static void LoadDefs(ModContentPack pack, XDocument doc)
		{
			foreach (var el in doc.Root.Elements())
			{
				var def = (Def)ObjectFrom(el, TypeNamed(el.Name.LocalName));
				def.modContentPack = pack;
				pack.defs.Add(def);
				typeof(DefDatabase<>).MakeGenericType(DatabaseType(def.GetType())).GetMethod("Add").Invoke(null, new object[] { def });
			}
		}

		public static Type TypeNamed(string name)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
				?? typeof(Def).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
			if (type == null) Log.Error($"Could not find a type named {name}");
			return type;
		}

		/// <summary>Builds an object of the element's Class attribute or the given type: child elements set its fields.</summary>
		public static object ObjectFrom(XElement el, Type type)
		{
			// Inheritance through Name and ParentName attributes is not applied in this stub,
			// unlike RimWorld's XML loading.
			var cls = el.Attribute("Class")?.Value;
			if (cls != null) type = TypeNamed(cls);
			if (!type.IsClass || type == typeof(string) || type == typeof(Type)) return ParseHelper.FromString(el.Value, type);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var itemType = type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(type);
				foreach (var li in el.Elements())
				{
					if (typeof(Def).IsAssignableFrom(itemType))
					{
						var index = list.Add(null);
						crossRefs.Add(() => list[index] = FindDefOrError(itemType, li.Value));
					}
					else list.Add(ObjectFrom(li, itemType));
				}
				return list;
			}
			var obj = Activator.CreateInstance(type);
			foreach (var child in el.Elements())
			{
				var field = type.GetField(child.Name.LocalName);
				if (field == null)
				{
					Log.Error($"XML error: {child.Name.LocalName} doesn't correspond to any field in type {type.Name}");
				}
				else if (typeof(Def).IsAssignableFrom(field.FieldType))
				{
					crossRefs.Add(() => field.SetValue(obj, FindDefOrError(field.FieldType, child.Value)));
				}
				else field.SetValue(obj, ObjectFrom(child, field.FieldType));
			}
			return obj;
		}

		private static Def FindDefOrError(Type type, string defName)
		{
			var def = FindDef(type, defName);
			if (def == null) Log.Error($"Could not resolve cross-reference to {type.Name} named {defName}");
			return def;
		}
	}

	public static class ParseHelper
	{
		public static object FromString(string s, Type type)
		{
			s = s.Trim();
			if (type == typeof(string)) return s;
			if (type == typeof(Type)) return LoadedModManager.TypeNamed(s);
			if (type.IsEnum) return Enum.Parse(type, s);
			if (type.IsPrimitive) return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
			// Any type not handled above is parsed as a Vector2 in this stub, unlike RimWorld's
			// parser, which handles many more types.
			var parts = s.Trim('(', ')').Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
			if (type == typeof(IntVec2)) return new IntVec2((int)parts[0], (int)parts[1]);
			if (type == typeof(IntVec3)) return new IntVec3((int)parts[0], (int)parts[1], (int)parts[2]);
			return new Vector2(parts[0], parts[1]);
		}

		public static string ToString(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
	}

	public static class ContentFinder<T> where T : UnityEngine.Object, new()
	{
		private static readonly Dictionary<string, T> found = new Dictionary<string, T>();

		/// <summary>
		/// Gives an empty object named after the path, with no image data, when a matching png
		/// exists; RimWorld loads the actual texture instead.
		/// </summary>
		public static T Get(string itemPath, bool reportFailure = true)
		{
			if (found.TryGetValue(itemPath, out var item)) return item;
			if (LoadedModManager.RunningMods.Any(m => File.Exists(Path.Combine(m.RootDir, "Textures", itemPath + ".png"))))
			{
				return found[itemPath] = new T { name = itemPath };
			}
			if (reportFailure) Log.Error($"Could not load {typeof(T).Name} at '{itemPath}' in any active mod or in base resources.");
			return null;
		}
	}

	public static class Log
	{
		/// <summary>
		/// Messages are only collected in these lists in this stub; RimWorld shows them in its
		/// debug log window.
		/// </summary>
		public static readonly List<string> messages = new List<string>(), warnings = new List<string>(), errors = new List<string>();
		public static void Message(string text) => messages.Add(text);
		public static void Warning(string text) => warnings.Add(text);
		public static void Error(string text) => errors.Add(text);
	}
}
