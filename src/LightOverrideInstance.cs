using UnityEngine;

/// <summary>
/// Run-time state of an active LightOverride; mTimeLeft counts down from mDuration to -mBlendOutTime.
/// </summary>
public class LightOverrideInstance
{
	public LightOverride mOverride;
	public float mTimeLeft;
	public float mCurrentWeight = 0.0f;

	public LightOverrideInstance(LightOverride o)
	{
		mOverride = o;
		mTimeLeft = o.mDuration;
	}
}
