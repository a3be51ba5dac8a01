using UnityEngine;

/// <summary>
/// Root of a world file.
/// </summary>
[System.Serializable]
public class WorldSaveData
{
	public WorldDefinition worldDef;
}
