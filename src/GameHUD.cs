using UnityEngine;

/// <summary>
/// In-round HUD screen; its pause menu (shown by the "Pause_Activate" code event) holds resumeButton.
/// </summary>
public class GameHUD : NGUIScreen_Base
{
	public GameObject resumeButton;

	public override void OnEnable()
	{
		base.OnEnable();
		UIEventListener.Get(resumeButton).onClick = OnClickResume;
	}

	void OnClickResume(GameObject obj)
	{
		Game().SetPaused(false);
	}

	public override GameObject GetDefaultSelectedButton()
	{
		return resumeButton;
	}
}
