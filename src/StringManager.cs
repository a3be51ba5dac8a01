using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Localised strings, one "key=value" line each in Strings/&lt;Language&gt;.txt ("\n" in a value is a line
/// break). GetString with fallback true answers a missing key as "[key]", with false as null.
/// </summary>
public static class StringManager
{
	public static string STRINGS_DIR = "./Assets/Resources/Strings/";

	public static event Action OnLoadStrings;

	static Dictionary<string, string> mStrings = new Dictionary<string, string>();

	static string TablePath(SystemLanguage language)
	{
		return Path.Combine(STRINGS_DIR, language + ".txt");
	}

	public static bool IsLanguageSupported(SystemLanguage language)
	{
		return File.Exists(TablePath(language));
	}

	public static void LoadStrings(SystemLanguage language)
	{
		mStrings.Clear();
		foreach (string line in File.ReadAllLines(TablePath(language)))
		{
			int split = line.IndexOf('=');
			if (split > 0 && !line.StartsWith("#"))
			{
				mStrings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim().Replace("\\n", "\n");
			}
		}
		Debug.Log("Loaded " + mStrings.Count + " strings for " + language);

		if (OnLoadStrings != null)
			OnLoadStrings();
	}

	public static string GetString(string key, bool fallback)
	{
		string text;
		if (mStrings.TryGetValue(key, out text))
			return text;

		return fallback ? "[" + key + "]" : null;
	}
}
