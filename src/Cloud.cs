using UnityEngine;

/// <summary>
/// A pooled cloud that drifts in ahead of the craft and casts shadow.
/// </summary>
public class Cloud : SpawnObjectScriptBase
{
}
