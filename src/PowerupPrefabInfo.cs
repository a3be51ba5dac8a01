using UnityEngine;

/// <summary>
/// Spawn rules for one powerup prefab: weight, regions, spacing and the unlock it needs.
/// </summary>
[System.Serializable]
public class PowerupPrefabInfo
{
	public GameObject Prefab;
	public float mFrequency = 1.0f;
	public int mMinStage = 0;
	public int mMaxStage = -1;
	public float mMinDistanceBetween;
	public ItemID mRequiredItemUnlock = ItemID.Undefined;
}
