// Stand-in for the Unity 4 engine's static services (Debug, Time, Screen, Application, settings, Resources, Random, GUI, attributes).
using System;
using System.IO;
namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get; set; }
		/// <summary>
		/// Messages go to the console here, with the context ignored, unlike Unity, which writes
		/// them to its log and the editor's Console window.
		/// </summary>
		public static void Log(object message, Object context = null) => Console.WriteLine(message ?? "Null");
		public static void LogWarning(object message, Object context = null) => Log("Warning: " + (message ?? "Null"));
		public static void LogError(object message, Object context = null) => Log("Error: " + (message ?? "Null"));
		public static void LogException(Exception e, Object context = null) => LogError(e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Split('\n')[0].Trim());
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale = 1;
		internal static void Advance(float dt) { frameCount++; realtimeSinceStartup += dt; time += deltaTime = dt * timeScale; }
		internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0; frameCount = 0; timeScale = 1; }
	}

	public struct Resolution
	{
		public int width, height;
	}
	public static class Screen
	{
		public static int width = 960, height = 544;
		public static bool fullScreen = true;
		/// <summary>
		/// A fixed 960 by 544 here, unlike Unity, which reports the display's actual current
		/// resolution.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = 960, height = 544 };
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public static class Application
	{
		public static bool isEditor { get; set; }
		public static bool isPlaying => true;
		public static bool isWebPlayer => false;
		public static RuntimePlatform platform => RuntimePlatform.PSP2;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static int targetFrameRate = -1;
		public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		/// <summary>
		/// Only logs here, unlike Unity, which loads the named scene into the current one.
		/// </summary>
		public static void LoadLevelAdditive(string name) => Debug.Log("LoadLevelAdditive " + name + ": no scenes in this build");
		/// <summary>
		/// Only logs here, unlike Unity, which closes the running player.
		/// </summary>
		public static void Quit() => Debug.Log("Application.Quit");
	}

	public static class QualitySettings
	{
		public static float shadowDistance = 150;
	}
	public static class RenderSettings
	{
		public static Color ambientLight, fogColor;
		public static Material skybox;
	}
	public static class SystemInfo
	{
		public static int graphicsShaderLevel => 30;
	}
	static class Statics
	{
		internal static void Reset()
		{
			Application.isEditor = Debug.isDebugBuild = AudioListener.pause = false;
			Application.targetFrameRate = -1;
			Screen.SetResolution(960, 544, true);
			QualitySettings.shadowDistance = 150;
			RenderSettings.ambientLight = RenderSettings.fogColor = default;
			RenderSettings.skybox = null;
			GUI.color = Color.white;
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Unloads nothing here, unlike Unity, which frees assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}

	public static class Random
	{
		static System.Random sRng = new System.Random();
		public static float Range(float min, float max) => min + (float)sRng.NextDouble() * (max - min);
		public static int Range(int min, int max) => min >= max ? min : sRng.Next(min, max);
	}

	public static class GUI
	{
		public static Color color = Color.white;
		/// <summary>
		/// An empty body here, unlike Unity, which draws the texture into the given rectangle.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) { }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
