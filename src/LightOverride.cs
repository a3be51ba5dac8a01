using UnityEngine;

/// <summary>
/// A timed colour/intensity override: blends in over mBlendInTime, holds until mDuration, then blends
/// out over mBlendOutTime. Higher priorities are applied later by SunPivot and win.
/// </summary>
[System.Serializable]
public class LightOverride
{
	public string mTag;
	public int mPriority = 0;
	public float mBlendWeight = 1.0f;
	public float mBlendInTime = 0.0f;
	public float mDuration = 1.0f;
	public float mBlendOutTime = 0.0f;

	public bool mOverrideSkyColor = false;
	public ColorSerialized mSkyColor = new ColorSerialized();
	public bool mOverrideScreenColor = false;
	public ColorSerialized mScreenColor = new ColorSerialized();
	public bool mOverrideAmbientColor = false;
	public ColorSerialized mAmbientColor = new ColorSerialized();
	public bool mOverrideSunColor = false;
	public ColorSerialized mSunColor = new ColorSerialized();
	public bool mOverrideSunIntensity = false;
	public float mSunIntensity = 1.0f;
}
