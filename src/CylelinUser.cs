/*
 * Keeps the account credentials on one lazily created shared instance, loaded from PlayerPrefs,
 * and logs in by posting them as a form from a coroutine run on JobManager. AttemptLogin
 * optionally saves the credentials, sets WaitingResponse and starts the request. When the reply
 * arrives, the coroutine sets the final state, updates the dialog message if drawingLoginDialog is
 * set, and then calls the handler.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The player's own game account. Credentials are kept in PlayerPrefs; AttemptLogin posts them to the
/// account server, which answers "OK" or "FAIL".
/// </summary>
public class CylelinUser
{
	public static string LOGIN_URL = "http://account.example/Account/Login.php";

	static CylelinUser sInstance = null;

	public string username;
	public string password;
	public LoginState loginState = LoginState.NotLoggedIn;
	public bool drawingLoginDialog = false;

	public static CylelinUser Instance()
	{
		// The instance is made on the first call only, so later PlayerPrefs changes are not
		// reread.
		if (sInstance == null)
		{
			sInstance = new CylelinUser();
			sInstance.username = PlayerPrefs.GetString("cylelin_username", string.Empty);
			sInstance.password = PlayerPrefs.GetString("cylelin_password", string.Empty);
		}
		return sInstance;
	}

	public void AttemptLogin(bool saveCredentials, UserLoginStateChangedHandler onStateChanged)
	{
		// Credentials are saved before the request is sent, so they stay saved even when the
		// server refuses them.
		if (saveCredentials)
		{
			PlayerPrefs.SetString("cylelin_username", username);
			PlayerPrefs.SetString("cylelin_password", password);
			PlayerPrefs.Save();
		}

		loginState = LoginState.WaitingResponse;
		JobManager.instance.StartCoroutine(DoLogin(onStateChanged));
	}

	IEnumerator DoLogin(UserLoginStateChangedHandler onStateChanged)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", username);
		form.AddField("password", password);
		WWW www = new WWW(LOGIN_URL, form);
		yield return www;

		string msg;
		if (www.error != null)
		{
			loginState = LoginState.NotLoggedIn;
			msg = "Couldn't reach the account server: " + www.error;
		}
		else if (www.text.Trim() == "OK")
		{
			loginState = LoginState.LoggedIn;
			msg = "Logged in as " + username + ".";
		}
		else
		{
			// Refused credentials are the only case that asks for registration.
			loginState = LoginState.RegisterDialog;
			msg = "Login failed: wrong username or password.";
		}
		Debug.Log("Login state: " + loginState);

		if (drawingLoginDialog)
		{
			NGUIScreen_Login.SetLoginDialogMsg(msg);
		}

		// The handler may be null. When given, it runs after the state and dialog message are set.
		if (onStateChanged != null)
		{
			onStateChanged(this);
		}
	}
}
