using UnityEngine;

/// <summary>
/// A pattern chosen for a region with its selection weight (0 for children of a sequence).
/// </summary>
public class PatternSelection
{
	public int patternIdx;
	public float patternWeight;

	public PatternSelection(int idx, float weight)
	{
		patternIdx = idx;
		patternWeight = weight;
	}
}
