using UnityEngine;

/// <summary>
/// Moves spawned objects that carry movement parameters; no code of the game starts a movement,
/// so there is nothing to move.
/// </summary>
public class MovementManager
{
	public class MovementInstance
	{
	}

	public static void init()
	{
	}

	public static void Cleanup()
	{
	}

	public static void UpdateAll()
	{
	}
}
