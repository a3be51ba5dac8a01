/*
 * Drives the login dialog. On enable it marks the user singleton as drawing the dialog, binds the
 * login and offline buttons and fills the username and password labels from the stored values.
 * Login copies the labels back, starts a login attempt and clears offline play, while offline
 * hides the dialog and sets offline play. Disabling clears the flag and broadcasts
 * OnNotifyLoginFinished.
 */
using UnityEngine;

public class NGUIScreen_Login : NGUIScreen_Base
{
	CylelinUser user;

	public GameObject login_btn;
	public GameObject offline_btn;
	public GameObject register_btn;

	public override void OnEnable()
	{
		base.OnEnable();

		user = CylelinUser.Instance();
		user.drawingLoginDialog = true;

		SetLoginDialogMsg("Please Login:");
		// Plain assignment rather than += replaces the handlers on each enable instead of stacking
		// them.
		UIEventListener.Get(login_btn).onClick = onClick_Login;
		UIEventListener.Get(offline_btn).onClick = onClick_Cancel;
		
		GameObject username_go = GameObject.Find("Login_Username");
		GameObject password_go = GameObject.Find("Login_Password");

		if ((username_go) && (password_go))
		{
				username_go.GetComponent<UILabel>().text = user.username;
				password_go.GetComponent<UILabel>().text = user.password;
		}			
	}

	public override void OnDisable()
	{
		base.OnDisable();
		user.drawingLoginDialog = false;

		// Sent on every disable, whether the dialog closed through login or offline.
		NGUIManager.Instance().BroadcastMessage("OnNotifyLoginFinished", SendMessageOptions.DontRequireReceiver);
	}

	public void onClick_Login(GameObject obj)
	{
		GameObject username_go = GameObject.Find("Login_Username");
		GameObject password_go = GameObject.Find("Login_Password");

		user.username = username_go.GetComponent<UILabel>().text;
		user.password = password_go.GetComponent<UILabel>().text;


		SetLoginDialogMsg("Logging in...");
		user.AttemptLogin(true, null);
		GameState.Instance().sessionPlayOffline = false;
	}

	private void onClick_Cancel (GameObject obj)
	{
		HideLoginDialog();
		GameState.Instance().sessionPlayOffline = true;
	}

	public static void HideLoginDialog()
	{
		NGUIManager.ActivateCodeEvent("DeactivateLoginDialog");
	}

	public static void SetLoginDialogMsg(string msg)
	{
		NGUIManager.UpdateLabel("Login_Msg", msg);
	}

	public override GameObject GetDefaultSelectedButton()
	{		
		return login_btn;
	}
}
