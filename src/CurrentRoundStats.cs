using UnityEngine;

/// <summary>
/// One run's numbers; kept across portal worlds, since GameState makes a new one only for a brand new round.
/// </summary>
public class CurrentRoundStats
{
	public float roundStartTime;
	public int multiplier = 1;
	public int currentRoundMaxMultiplier = 1;
	public bool enteredPortal = false;
	public long score;
	public long extraPoints;
	public int coinsCollected;
	public float distance;
}
