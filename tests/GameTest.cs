// Test base: a clean engine, temporary PlayerPrefs and PSN folders, the scene built through host/Scene and the host's commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	static readonly TextWriter console = Console.Out;
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();
	protected GameState game;

	protected GameTest()
	{
		Directory.CreateDirectory(dataDir);
		Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(dataDir, "prefs"));
		Environment.SetEnvironmentVariable("PSN_DATA_DIR", Path.Combine(dataDir, "psn"));
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Console.SetOut(output);
		Restart();
	}

	// A fresh engine with the same data folders, as a new start of the program.
	protected void Restart(bool debug = false, bool editor = false)
	{
		EngineLoop.Reset();
		GameState.loadSequenceDone = false;
		// statics that outlive EngineLoop.Reset: the powerup pools hold the last start's (destroyed) pickups
		typeof(Powerup_RandomSpawner).GetField("mPowerupPools", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Powerup_RandomSpawner.lastTimeUsedRegionWarp = 0;
		UICamera.disableInput = false;
		UICamera.selectedObject = null;
		Debug.isDebugBuild = debug;
		Application.isEditor = editor;
		game = Scene.Build();
	}

	protected void Run(params string[] commands)
	{
		foreach (string c in commands)
			Program.Run(c);
	}

	protected string Output { get { return output.ToString(); } }

	protected void ClearOutput()
	{
		output.GetStringBuilder().Clear();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Console.SetOut(console);
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}
}
