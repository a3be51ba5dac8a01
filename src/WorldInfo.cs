using UnityEngine;

/// <summary>
/// A playable world: its display name, where its file lives and how it is loaded.
/// </summary>
public class WorldInfo
{
	public string name;
	public LocalFile localFile;
	public bool showInList;
	public bool hasLeaderboards;
	public bool optimizedLoad;
	public ItemID requiredItemID = ItemID.Undefined;
	public WorldSaveData cachedWorldData;

	public virtual bool IsBuiltInWorld()
	{
		return false;
	}
}
