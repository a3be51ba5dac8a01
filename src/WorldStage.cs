using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The patterns chosen for a region, and whether their buildings are already in the pools.
/// </summary>
public class WorldStage
{
	public static int NUM_PATTERNS_PER_STAGE = 3;

	public List<PatternSelection> mStageSpawnPatterns = new List<PatternSelection>();
	public bool bPreSpawned;

	public bool IsPreSpawned()
	{
		return bPreSpawned;
	}
}
