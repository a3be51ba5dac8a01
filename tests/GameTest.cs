// Test base: a clean engine, temporary PlayerPrefs and PSN folders, the scene built through host/Scene and the host's commands.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

	// Play on the launch menu, then the first world; a fixed seed keeps its buildings the same on every day.
	protected void StartRound()
	{
		game.FixedSeed = 7;
		Run("wait 6", "click 0_menu_play", "wait 1", "click world_Basic", "wait 2");
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
	}

	protected static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// Runs body with the news, account and backend hosts mapped to a local port where the stand-in server answers (or nothing listens).
	protected void WithServer(bool serve, Action body)
	{
		string dir = Path.Combine(dataDir, "server");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "news.json"), "[{\"id\":\"1\",\"headline\":\"First\",\"text\":\"One\",\"linkurl\":\"http://news.example/a\",\"imageurl\":\"\"},"
			+ "{\"id\":\"2\",\"headline\":\"Second\",\"text\":\"Two\",\"linkurl\":\"http://news.example/b\",\"imageurl\":\"\"}]");
		File.WriteAllText(Path.Combine(dir, "users.txt"), "pilot:skyward\n");
		int port = FreePort();
		HttpListener server = serve ? StandInServer.Start(port, dir) : null;
		Environment.SetEnvironmentVariable("WWW_HOST_MAP", "news.example=127.0.0.1:" + port + ",account.example=127.0.0.1:" + port + ",game-backend.example=127.0.0.1:" + port);
		try
		{
			body();
		}
		finally
		{
			Environment.SetEnvironmentVariable("WWW_HOST_MAP", null);
			if (server != null)
				server.Stop();
		}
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
