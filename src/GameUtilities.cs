/*
 * Static helpers for world files. One checks a proposed world file name against emptiness,
 * forbidden characters and an existing file in the user world directory. Another decides from the
 * player's unlocked items whether a world can be played.
 */
using UnityEngine;
using System.IO;

public class GameUtilities : MonoBehaviour
{
	public static void SaveDefaultTexture(string filePath)
	{
	}

	public static bool ValidateFileName(string filename, out string error)
	{
		if (filename == null || filename == string.Empty)
		{
			error = "Must choose a file name.";
			return false;
		}
		else if (filename.IndexOfAny(new char[] { '.', '\\', '/'}) != -1)
		{
			error = "Invalid Characters!";
			return false;
		}
		else
		{
			// Appends .xml to build the path, so "Moon" is checked as Moon.xml in that directory;
			// the earlier character check keeps the name a single plain file.
			string newFile = System.IO.Path.Combine(GameState.USER_DEFAULT_WORLD_DIR, filename + ".xml");
			if (File.Exists(newFile))
			{
				error = "a file with that name already exists. Please pick another name:";
				return false;
			}
		}
		// filename is valid
		error = string.Empty;
		return true;
	}

	public static bool WorldIsUnlocked(WorldInfo world)
	{
		GameState gs = GameState.Instance();
		// With no GameState instance, every world counts as unlocked.
		if (!gs)
			return true;

		// A requiredItemID of 0 means no item is needed.
		return world.requiredItemID == 0 || gs.mStatsLogic.IsItemUnlocked(gs.mStats, world.requiredItemID);
	}
}
