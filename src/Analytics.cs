using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Anonymous usage statistics: page views and events are recorded and logged only while enabled.
/// </summary>
public static class Analytics
{
	public static bool isEnabled = false;
	public static string buildType = string.Empty;
	public static List<string> recorded = new List<string>();

	public static void Init(string build)
	{
		buildType = build;
		recorded.Clear();
	}

	public static void TrackPageView(string page)
	{
		Record("page " + page);
	}

	public static void TrackEvent(string category, string action)
	{
		Record("event " + category + "/" + action);
	}

	static void Record(string entry)
	{
		if (!isEnabled)
			return;
		recorded.Add(entry);
		Debug.Log("Analytics (" + buildType + "): " + entry);
	}
}
