using UnityEngine;

/// <summary>
/// Where to return after a portal world: the master world and the region it was left in.
/// </summary>
public class SavedWorldState
{
	public WorldInfo worldInfo;
	public int region;
}
