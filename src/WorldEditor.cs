using UnityEngine;

/// <summary>
/// Holds the world being edited and the sun slider that previews the sun's course.
/// </summary>
public class WorldEditor : MonoBehaviour
{
	[System.NonSerialized]
	public WorldDefinition worldDef;
	public float sunSliderPct;

	public void Init()
	{
	}

	public bool LoadWorldDef(string fileName, string filePath, GameEnvironmentOverride overrideParms)
	{
		WorldSaveData save = WorldSaveLoad.LoadFromFile(fileName, false, filePath, false);
		if (save == null)
			return false;
		WorldSaveLoad.PostLoadWorldDef(save.worldDef, true);
		worldDef = save.worldDef;
		return true;
	}

	// position of a grid cell (row * 64 + col) in a chunk; rows run along x, columns along z
	public static Vector3 GetWorldPosition(int gridIdx, Vector3 chunkOrigin)
	{
		int row, col;
		SpawnPatternUtils.GetSpaceRowCol(gridIdx, out row, out col);
		float cell = SpawnPatternUtils.GetSubdivSize();
		return chunkOrigin + new Vector3(row * cell, 0, col * cell);
	}
}
