using UnityEngine;

/// <summary>
/// The craft's in-round HUD. It lives in the scene, not under the craft, so it outlives a craft that is
/// destroyed when a world is left (the portal indicator is switched off after that).
/// </summary>
public class PlayerHUD : MonoBehaviour
{
	public GameObject portalIndicatorObj;
	public UILabel messageLabel;
	public UILabel multiplierLabel;
	public UILabel regionLabel;
}
