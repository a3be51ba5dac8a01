using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A bucket of spawned objects: pooled ones of one class, or the ones active in a chunk.
/// </summary>
public class BuildingPool
{
	public Stack<SpawnObjectScriptBase> mPool = new Stack<SpawnObjectScriptBase>();
}
