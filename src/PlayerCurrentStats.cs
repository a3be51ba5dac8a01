using UnityEngine;

/// <summary>
/// The player's progression data; PlayerStats holds the rules that change it.
/// </summary>
public class PlayerCurrentStats
{
	public int Level = 1;
	public int XpToNextLevel = 0;
	public int[] objectiveSlots = new int[PlayerStats.NUM_OBJECTIVES];
	public int[] objectiveProgress = new int[PlayerStats.NUM_OBJECTIVES];
	public bool[] objectiveDone = new bool[PlayerStats.NUM_OBJECTIVES];
	public long[] roundStats = new long[System.Enum.GetValues(typeof(PlayerStatType)).Length];
	public long[] allTimeStats = new long[System.Enum.GetValues(typeof(PlayerStatType)).Length];
}
