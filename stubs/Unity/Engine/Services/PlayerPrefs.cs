// Stand-in for Unity's UnityEngine.PlayerPrefs (not the real engine): keys kept in a text file, one "key<TAB>type<TAB>value" a line,
// written like the engine's: at Save, before the file changes and at exit (not at every change, which the rate timer makes each frame).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string path;
		static bool dirty;

		static PlayerPrefs()
		{
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush();
		}

		// The file is $UNITY_PLAYERPREFS, else ~/.unity_playerprefs (or ./unity_playerprefs when there is no home folder).
		public static string FilePath
		{
			get
			{
				if (path == null)
				{
					string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
					if (string.IsNullOrEmpty(path))
						path = string.IsNullOrEmpty(home) ? "unity_playerprefs" : Path.Combine(home, ".unity_playerprefs");
				}
				return path;
			}
			// Unity's PlayerPrefs has no such setter. Here it first saves pending changes to the
			// old file, then drops the loaded keys so the next access reads the new file.
			set
			{
				Flush();
				path = value;
				values = null;
			}
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null)
					return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t', 3);
						if (p.Length < 3)
							continue;
						string v = Uri.UnescapeDataString(p[2]);
						values[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[1] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : v;
					}
				return values;
			}
		}

		static void Flush()
		{
			if (dirty)
				Save();
		}

		public static void Save()
		{
			dirty = false;
			var lines = new List<string>();
			foreach (var kv in Values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				lines.Add(Uri.EscapeDataString(kv.Key) + "\t" + type + "\t" + Uri.EscapeDataString(v));
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
			Directory.CreateDirectory(dir);
			File.WriteAllLines(FilePath, lines);
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			dirty = true;
		}

		static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				dirty = true;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			dirty = true;
		}
	}
}
