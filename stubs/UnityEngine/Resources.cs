// Stand-in for UnityEngine.Resources: loads from 002_Mimenia/Resources. A text or JSON file there is a TextAsset;
// art and prefabs are not in the project, so those load as blank placeholders (see Placeholder), but for a prefab that
// the project describes as data, read through Prefabs.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static string root;

		// The Resources folder: MIMENIA_RESOURCES, else 002_Mimenia/Resources found upwards from the working folder or the program.
		public static string Root
		{
			get
			{
				if (root == null)
					root = Environment.GetEnvironmentVariable("MIMENIA_RESOURCES") ?? Find(Directory.GetCurrentDirectory()) ?? Find(AppContext.BaseDirectory);
				return root;
			}
			set { root = value; }
		}

		static string Find(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
			{
				string candidate = Path.Combine(d.FullName, "002_Mimenia", "Resources");
				if (Directory.Exists(candidate))
					return candidate;
			}
			return null;
		}

		static string TextFile(string path)
		{
			if (Root == null)
				return null;
			foreach (string ext in new[] { ".json", ".txt", ".bytes", "" })
			{
				string file = Path.Combine(Root, path + ext);
				if (File.Exists(file))
					return file;
			}
			return null;
		}

		// Reads a prefab that the project describes as data (a JSON file at its path) as the game's serializer reads it:
		// the object of the asked type, with the parts and values the file gives. The host sets it.
		public static Func<string, Type, Object> Prefabs;

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = TextFile(path);
			if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
				return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			bool prefab = systemTypeInstance == typeof(GameObject) || typeof(Component).IsAssignableFrom(systemTypeInstance);
			Object asset = file != null && prefab && Prefabs != null ? Prefabs(File.ReadAllText(file), systemTypeInstance) : Placeholder.Asset(systemTypeInstance);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}
	}
}
