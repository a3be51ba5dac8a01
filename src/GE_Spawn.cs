using UnityEngine;

/// <summary>
/// Spawns one object of the referenced class at the source object's position.
/// </summary>
[System.Serializable]
public class GE_Spawn : GameEventBase
{
	public SpawnObjRef spawnObjRef = new SpawnObjRef();

	public override void Execute(SpawnObjectScriptBase source)
	{
		WorldSpawnManager sm = GameState.Instance().spawnManager;
		int classIdx = GameState.Instance().worldDef.GetSpawnObjectIndex(spawnObjRef.objectID);
		if (classIdx < 0)
		{
			Debug.LogWarning("GE_Spawn: unknown object id " + spawnObjRef.objectID);
			return;
		}
		SpawnObjectScriptBase obj = sm.GetBuildingFromBucket(classIdx, source.transform.position, Quaternion.identity);
		if (obj)
			sm.AddRoundCleanupObj(obj.gameObject);
	}
}
