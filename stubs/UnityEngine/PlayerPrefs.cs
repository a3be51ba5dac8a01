// Stand-in for the Unity 4 engine's PlayerPrefs: kept in a text file (escaped key, type, value per line) under $PLAYERPREFS_DIR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> sPrefs;
		static string FilePath
		{
			get
			{
				string d = Environment.GetEnvironmentVariable("PLAYERPREFS_DIR");
				d = string.IsNullOrEmpty(d) ? Path.Combine(Path.GetTempPath(), "playerprefs") : d;
				Directory.CreateDirectory(d);
				return Path.Combine(d, "playerprefs.txt");
			}
		}
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (sPrefs != null) return sPrefs;
				sPrefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string[] p in File.ReadAllLines(FilePath).Select(l => l.Split(' ')).Where(p => p.Length == 3))
					{
						string v = Uri.UnescapeDataString(p[2]);
						sPrefs[Uri.UnescapeDataString(p[0])] = p[1] == "int" ? int.Parse(v) : p[1] == "float" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				return sPrefs;
			}
		}
		public static void Save() => File.WriteAllLines(FilePath, Prefs.Select(kv => Uri.EscapeDataString(kv.Key) + " " +
			(kv.Value is int ? "int" : kv.Value is float ? "float" : "string") + " " + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
		/// <summary>
		/// Each set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save or quit.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		internal static void Reset() => sPrefs = null;
	}
}
