// The start: builds the scene, runs the frame loop and reads the host's commands (standard input or --script FILE).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		// Commands come from standard input unless "--script FILE" is given; the whole script file
		// is read into memory before the scene is built.
		TextReader input = Console.In;
		for (int i = 0; i < args.Length; i++)
		{
			// Flags must match exactly. A trailing "--script" with no file name is skipped and
			// input stays on standard input. The ++i steps past the file name so it is not read as
			// a flag.
			if (args[i] == "--debug") Debug.isDebugBuild = true;
			else if (args[i] == "--editor") Application.isEditor = true;
			else if (args[i] == "--script" && i + 1 < args.Length) input = new StringReader(File.ReadAllText(args[++i]));
		}
		// Relative paths resolve against the current directory, so it is moved to the executable's
		// folder before anything is loaded.
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Scene.Build();
		string line;
		// Reading stops at end of input or when Run returns false for "quit". Either way
		// EngineLoop.Quit runs afterwards.
		while ((line = input.ReadLine()) != null && Run(line))
		{
		}
		EngineLoop.Quit();
		return 0;
	}

	// Runs one command line; false on quit.
	public static bool Run(string line)
	{
		// The line is split into at most three parts, so the text for "type" keeps its spaces:
		// "type NameInput Ace Pilot" gives "type", "NameInput", "Ace Pilot".
		string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || parts[0].StartsWith("#"))
			return true;
		switch (parts[0])
		{
		case "wait":
			EngineLoop.Run(Seconds(parts, 1));
			break;
		case "press":
		case "hold":
			// Enum.Parse is called with ignoreCase true, so "space" and "Space" both name
			// KeyCode.Space.
			KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true);
			Input.SetKey(key, true);
			// "press" keeps the key down for one step and "hold" for the given seconds, default 1.
			// The release then gets its own step so code sees the key go up.
			if (parts[0] == "press") EngineLoop.Step();
			else EngineLoop.Run(Seconds(parts, 2));
			Input.SetKey(key, false);
			EngineLoop.Step();
			break;
		case "click":
			GameObject target = GameObject.Find(parts[1]);
			if (target) UICamera.Notify(target, "OnClick");
			else Console.WriteLine("no active object named " + parts[1]);
			EngineLoop.Step();
			break;
		case "type":
			GameObject field = GameObject.Find(parts[1]);
			string text = parts.Length > 2 ? parts[2] : string.Empty;
			if (!field) Console.WriteLine("no active object named " + parts[1]);
			else if (field.GetComponent<UIInput>()) field.GetComponent<UIInput>().value = text;
			else if (field.GetComponent<UILabel>()) field.GetComponent<UILabel>().text = text;
			EngineLoop.Step();
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("unknown command: " + line);
			break;
		}
		return true;
	}

	static float Seconds(string[] parts, int idx)
	{
		// A missing argument gives 1 second. The invariant culture makes "0.5" parse the same in
		// every locale.
		return parts.Length > idx ? float.Parse(parts[idx], System.Globalization.CultureInfo.InvariantCulture) : 1.0f;
	}
}
