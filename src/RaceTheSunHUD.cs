using UnityEngine;

/// <summary>
/// Full-screen fades and links. A fade is a screen-colour LightOverride on the sun pivot, drawn by
/// fadeManager while its colour shows.
/// </summary>
public class RaceTheSunHUD : MonoBehaviour
{
	static RaceTheSunHUD sInstance = null;

	public ScreenFadeManager fadeManager;
	public Texture mFadeWhite;

	public static RaceTheSunHUD Instance()
	{
		return sInstance;
	}

	void Awake()
	{
		sInstance = this;
	}

	public void Init()
	{
		transform.parent = GameState.Instance().persistentObjectRoot;
		fadeManager.gameObject.SetActive(false);
	}

	public static bool IsDemo()
	{
		return false;
	}

	// No phone-controller SDK on this platform, so there is never a logo to show.
	public static void UpdateBrassMonkeyLogoVisibility()
	{
	}

	// Only the fades live here; nothing changes with the state.
	public void SetState(CurrentGameState state)
	{
	}

	public void DoScreenFade(Color color, float blendIn, float duration, float blendOut, string tag = null)
	{
		LightOverride fade = new LightOverride();
		fade.mTag = tag;
		fade.mPriority = 1000;
		fade.mBlendInTime = blendIn;
		fade.mDuration = duration;
		fade.mBlendOutTime = blendOut;
		fade.mOverrideScreenColor = true;
		fade.mScreenColor = new ColorSerialized((int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255), (int)(color.a * 255));
		GameState.Instance().sunPivot.AddColorOverride(fade);
	}

	public void CancelScreenFade(string tag)
	{
		GameState.Instance().sunPivot.RemoveColorOverride(tag);
	}

	// Starts from black and clears over a second.
	public void DoIntroFade()
	{
		DoScreenFade(Color.black, 0.0f, 0.0f, 1.0f);
	}

	public void DoOpenURL(string url)
	{
		Debug.Log("Opening URL: " + url);
	}
}
