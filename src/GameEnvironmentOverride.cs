using UnityEngine;

/// <summary>
/// Overrides for starting a world: a file to edit, a region to start at, one forced pattern.
/// Negative indices and a null file name mean no override.
/// </summary>
public class GameEnvironmentOverride
{
	public string fileName = null;
	public string filePath;
	public int patternIndex = -1;
	public int startStageIndex = -1;
}
