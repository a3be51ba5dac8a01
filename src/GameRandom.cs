using UnityEngine;

/// <summary>
/// Seeded random numbers for the world, so the same seed gives the same world.
/// </summary>
public static class GameRandom
{
	private static System.Random mRandom = new System.Random(0);

	// nearby seeds (neighbouring chunks, next stage) start far apart in the generator
	public static void Init(int seed)
	{
		mRandom = new System.Random(unchecked(seed * -1640531535));
	}

	// in [min, max)
	public static float Range(float min, float max)
	{
		return min + (float)mRandom.NextDouble() * (max - min);
	}

	// max exclusive
	public static int Range(int min, int max)
	{
		return mRandom.Next(min, max);
	}
}
