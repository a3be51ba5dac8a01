using UnityEngine;

/// <summary>
/// One chunk slot of the spawn grid; mPatternIdx -1 leaves the chunk empty.
/// </summary>
public class SpawnedChunk
{
	public BuildingPool activeBuildings;
	public int gridX;
	public int gridY;
	public int mPatternIdx = -1;
	public int mSourceStage = -1;
	public int nextSpawnRow;
	public int spawnChunkID;
	public bool spawned;
}
