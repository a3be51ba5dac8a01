/*
 * Describes a world that ships with the game: the constructor copies its arguments into the
 * WorldInfo fields, turns file name and folder into a LocalFile, and IsBuiltInWorld answers true.
 */
using UnityEngine;

/// <summary>
/// A world shipped with the game.
/// </summary>
public class LocalWorldData : WorldInfo
{
	public LocalWorldData(string title, string desc, string fileName, string folder, bool showInWorldList, bool editable, bool leaderboards, ItemID requiredItem, bool optimized = false)
	{
		name = title;
		localFile = new LocalFile(fileName, folder);
		showInList = showInWorldList;
		hasLeaderboards = leaderboards;
		requiredItemID = requiredItem;
		optimizedLoad = optimized;
	}

	public override bool IsBuiltInWorld()
	{
		return true;
	}
}
