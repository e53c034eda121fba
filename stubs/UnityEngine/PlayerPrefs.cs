// Stand-in for UnityEngine.PlayerPrefs: keys and values kept in a JSON file (FilePath), written on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Only strings and ints are kept. Unity's PlayerPrefs also has GetFloat, SetFloat and
	/// DeleteKey.
	/// </summary>
	public static class PlayerPrefs
	{
		static string path = System.Environment.GetEnvironmentVariable("MIMENIA_PREFS") ?? "PlayerPrefs.prefs.json";
		static Dictionary<string, object> values;

		public static string FilePath
		{
			get { return path; }
			set { path = value; values = null; }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					values = (File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : null) ?? new Dictionary<string, object>();
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = (long)value;
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void Save()
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}
}
