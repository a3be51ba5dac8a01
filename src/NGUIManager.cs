using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The UI root on "NGUICamera": its screens, the screen stack, the generic dialog, labels by name, the
/// selection and the named code events that stand for the tweens set up in the scene.
/// </summary>
public class NGUIManager : MonoBehaviour
{
	/// <summary>
	/// A named UI event: shows, then hides objects, makes panels visible and sends a message.
	/// </summary>
	[System.Serializable]
	public class CodeEvent
	{
		public string name;
		public GameObject[] deactivate = new GameObject[0];
		public GameObject[] activate = new GameObject[0];
		public UIPanel[] showPanels = new UIPanel[0];
		public GameObject messageTarget;
		public string message;
	}

	static NGUIManager sInstance = null;
	static bool sStandardUIDialogActive = false;
	public static bool isShowingHighlight = false;

	public NGUIScreen_Launch screen_Launch;
	public NGUIScreen_Leaderboards screen_Leaderboards;
	public NGUIScreen_ObjectivesPanel screen_Objectives;
	public NGUIScreen_Base screen_Options;
	public NGUIScreen_Base screen_Player;
	public NGUIScreen_Base screen_Editor;
	public NGUIScreen_Base screen_Worlds;
	public NGUIScreen_GameOver screen_GameOver;
	public NGUIScreen_Login screen_Login;
	public NGUIScreen_GenericDialog genericDialog;
	public GameHUD gameHUD;

	public GameObject userWorldMsg;
	public UILabel userWorldNameLabel;
	public UILabel userWorldAuthorLabel;

	public GameObject highlight;
	public UILabel highlightLabel;

	public List<CodeEvent> codeEvents = new List<CodeEvent>();

	public CurrentGameState mCurrentState = CurrentGameState.GS_Unititialized;

	List<NGUIScreen_Base> mScreenStack = new List<NGUIScreen_Base>();
	float mInputDisabledUntil = 0.0f;
	bool mInputTimerRunning = false;
	GameObject mHighlightTarget;
	GameObject mLockedSelection;

	public static NGUIManager Instance()
	{
		return sInstance;
	}

	void Awake()
	{
		sInstance = this;
	}

	// Also clears the static UI state an earlier scene may have left.
	public void Init()
	{
		sStandardUIDialogActive = false;
		isShowingHighlight = false;
	}

	void Update()
	{
		if (mInputTimerRunning && Time.realtimeSinceStartup >= mInputDisabledUntil)
		{
			mInputTimerRunning = false;
			UICamera.disableInput = false;
		}

		if (mLockedSelection && UICamera.selectedObject != mLockedSelection)
		{
			UICamera.selectedObject = mLockedSelection;
		}

		if (mCurrentState == CurrentGameState.GS_Playing && cInput.GetKeyDown("Pause"))
		{
			GameState.Instance().TogglePause();
		}

		if (UICamera.disableInput)
			return;

		if (cInput.GetKeyDown("MenuBack"))
		{
			LeaveTopScreen();
		}
		else if (cInput.GetKeyDown("MenuPageLeft"))
		{
			SendToTopScreen("BrowseLeft");
		}
		else if (cInput.GetKeyDown("MenuPageRight"))
		{
			SendToTopScreen("BrowseRight");
		}
	}

	// Only screens opened from a menu are left with MenuBack; a screen hidden under the one leaving
	// shows again.
	void LeaveTopScreen()
	{
		NGUIScreen_Base top = TopMostScreen();
		if (top != screen_Worlds && top != screen_Player && top != screen_Options && top != screen_Editor && top != screen_Leaderboards && top != screen_Login)
			return;

		top.OnScreenExit();
		NGUIScreen_Base below = mScreenStack.Count > 0 ? mScreenStack[mScreenStack.Count - 1] : null;
		if (below && !below.gameObject.activeSelf)
		{
			below.EnableScreen();
		}
		top.OnTweenOutFinished();
	}

	static void SendToTopScreen(string message)
	{
		NGUIScreen_Base top = TopMostScreen();
		if (top)
			top.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
	}

	public static NGUIScreen_Base TopMostScreen()
	{
		List<NGUIScreen_Base> stack = Instance().mScreenStack;
		for (int i = stack.Count - 1; i >= 0; --i)
		{
			if (stack[i] && stack[i].gameObject.activeInHierarchy)
				return stack[i];
		}
		return null;
	}

	public static void NotifyScreenActivated(NGUIScreen_Base screen, bool activated)
	{
		List<NGUIScreen_Base> stack = Instance().mScreenStack;
		if (activated)
		{
			// Screens hidden without exiting are dropped from the top; the screen below keeps its selection.
			while (stack.Count > 0 && (!stack[stack.Count - 1] || !stack[stack.Count - 1].gameObject.activeInHierarchy))
			{
				stack.RemoveAt(stack.Count - 1);
			}
			if (stack.Count > 0 && stack[stack.Count - 1] != screen)
			{
				stack[stack.Count - 1].RecordSelectedObject(UICamera.selectedObject);
			}
			stack.Remove(screen);
			stack.Add(screen);
		}
		else
		{
			bool wasTop = stack.Count > 0 && stack[stack.Count - 1] == screen;
			stack.Remove(screen);
			NGUIScreen_Base top = TopMostScreen();
			if (wasTop && top)
			{
				top.NotifyBecameTopmost();
			}
		}
	}

	public void NotifyStateChange(CurrentGameState state)
	{
		mCurrentState = state;
		switch (state)
		{
			case CurrentGameState.GS_LaunchScreen:
				ShowOnly(screen_Launch);
				break;
			case CurrentGameState.GS_Playing:
				ShowOnly(gameHUD);
				break;
			case CurrentGameState.GS_GameOver:
				ShowOnly(screen_GameOver);
				break;
			default:
				ShowOnly(null);
				break;
		}
	}

	// Hides every other screen of a game state; the shown one keeps running if it is already up.
	void ShowOnly(NGUIScreen_Base screen)
	{
		NGUIScreen_Base[] screens = { screen_Launch, screen_Worlds, screen_Player, screen_Options, screen_Editor, screen_Leaderboards, screen_GameOver, screen_Objectives, screen_Objectives.levelupScreen, gameHUD };
		foreach (NGUIScreen_Base other in screens)
		{
			if (other != screen && other.gameObject.activeSelf)
			{
				other.gameObject.SetActive(false);
				mScreenStack.Remove(other);
			}
		}

		if (screen && !screen.gameObject.activeSelf)
		{
			screen.EnableScreen();
		}
	}

	public static void ActivateCodeEvent(string eventName)
	{
		CodeEvent e = Instance().codeEvents.Find(c => c.name == eventName);
		if (e == null)
		{
			Debug.LogError("Unknown code event: " + eventName);
			return;
		}

		foreach (GameObject obj in e.activate)
			obj.SetActive(true);
		foreach (GameObject obj in e.deactivate)
			obj.SetActive(false);
		foreach (UIPanel panel in e.showPanels)
			panel.alpha = 1.0f;
		if (e.messageTarget)
			e.messageTarget.SendMessage(e.message);
	}

	// Finds the label among all, hidden ones included.
	public static void UpdateLabel(string labelName, string text)
	{
		foreach (UILabel label in Instance().GetComponentsInChildren<UILabel>(true))
		{
			if (label.gameObject.name == labelName)
			{
				label.text = text;
				return;
			}
		}
		Debug.LogWarning("No label named " + labelName);
	}

	public void Dialog(string title, string message, DialogType type = DialogType.OK, GenericDialogMessage onOK = null, GenericDialogMessage onCancel = null, GenericDialogMessage onNo = null)
	{
		genericDialog.DoDialog(title, message, type, onOK, onCancel, onNo);
	}

	public void DialogClose()
	{
		genericDialog.gameObject.SetActive(false);
	}

	public bool DialogIsActive()
	{
		return genericDialog.gameObject.activeInHierarchy;
	}

	// The generic dialog or a system overlay.
	public static bool DrawingDialog()
	{
		return sStandardUIDialogActive || Instance().DialogIsActive();
	}

	public static void ActivateStandardUIDialog()
	{
		sStandardUIDialogActive = true;
	}

	public static void DeactivateStandardUIDialog()
	{
		sStandardUIDialogActive = false;
	}

	// Input comes back by unscaled time, so it also does while the game is paused.
	public void DisableInputForTime(float seconds)
	{
		UICamera.disableInput = true;
		mInputDisabledUntil = Mathf.Max(mInputDisabledUntil, Time.realtimeSinceStartup + seconds);
		mInputTimerRunning = true;
	}

	public static void SetSelectedObject(GameObject obj)
	{
		UICamera.selectedObject = obj;
	}

	public static GameObject SelectedObject()
	{
		return UICamera.selectedObject;
	}

	public static void DeleteAllChildren(GameObject parent)
	{
		for (int i = parent.transform.childCount - 1; i >= 0; --i)
		{
			// Hidden and detached at once, since Destroy only takes effect at the end of the frame.
			GameObject child = parent.transform.GetChild(i).gameObject;
			child.SetActive(false);
			child.transform.parent = null;
			Destroy(child);
		}
	}

	// Shows the message until the target is clicked; selectTarget moves the selection onto it.
	public void DoScreenHighlight(GameObject target, string message, bool selectTarget, float inputDelay)
	{
		isShowingHighlight = true;
		mHighlightTarget = target;
		highlightLabel.text = message;
		highlight.SetActive(true);
		UIEventListener.Get(target).onClick += OnHighlightTargetClicked;
		if (selectTarget)
		{
			SetSelectedObject(target);
		}
		DisableInputForTime(inputDelay);
	}

	void OnHighlightTargetClicked(GameObject obj)
	{
		EndScreenHighlight();
	}

	public void EndScreenHighlight()
	{
		UIEventListener.Get(mHighlightTarget).onClick -= OnHighlightTargetClicked;
		highlight.SetActive(false);
		isShowingHighlight = false;
		UnlockButtonSelection();
	}

	public void LockSelectionToButton(GameObject button)
	{
		mLockedSelection = button;
		SetSelectedObject(button);
	}

	public void UnlockButtonSelection()
	{
		mLockedSelection = null;
	}

	public void UserWorldMsg_Activate(string worldName, string author)
	{
		userWorldNameLabel.text = worldName;
		userWorldAuthorLabel.text = "by " + author;
		userWorldMsg.SetActive(true);
	}

	public void UserWorldMsg_Deactivate()
	{
		userWorldMsg.SetActive(false);
	}

	// No prompt on this platform names the bound inputs.
	public void SetupSpecialInputStrings()
	{
	}
}
