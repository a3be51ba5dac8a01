// Builds what the scene holds under NGUICamera: NGUIManager, every screen with the children their code names, the generic dialog, the code events, and the HUD prefab.
using UnityEngine;

public static partial class Scene
{
	/// <summary>
	/// Every UI object is parented when it is made. active defaults to true; pass false for objects
	/// that screens or code events show later.
	/// </summary>
	static GameObject UiObj(string name, GameObject parent, bool active = true)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent.transform;
		obj.SetActive(active);
		return obj;
	}

	static UILabel UiLabel(string name, GameObject parent, string text = "", bool active = true)
	{
		// Label text defaults to empty, so labels filled at runtime need no text here.
		UILabel label = UiObj(name, parent, active).AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	/// <summary>
	/// A button is an object with UIKeyNavigation plus a caption child named with a "Label" suffix:
	/// "PlayAgainBtn" gets "PlayAgainBtnLabel". The caption is always made active, even when the
	/// button itself starts inactive.
	/// </summary>
	static GameObject UiButton(string name, GameObject parent, string text, bool active = true)
	{
		GameObject button = UiObj(name, parent, active);
		button.AddComponent<UIKeyNavigation>();
		UiLabel(name + "Label", button, text);
		return button;
	}

	// An inactive row/button template with the named labels.
	static GameObject UiPrefab(string name, params string[] labels)
	{
		// The prefab is deactivated first, and each given name becomes a child UILabel with empty
		// text.
		GameObject prefab = GameObject.CreatePrefab(name);
		prefab.SetActive(false);
		foreach (string label in labels)
			UiLabel(label, prefab);
		return prefab;
	}

	/// <summary>
	/// The event is added to m.codeEvents and also returned, so callers can set more fields, as
	/// UiScreen sets showPanels. activate and deactivate are assigned only when arrays are passed;
	/// otherwise they keep CodeEvent's own initial values.
	/// </summary>
	static NGUIManager.CodeEvent UiEvent(NGUIManager m, string name, GameObject[] on = null, GameObject[] off = null, GameObject target = null, string message = null)
	{
		NGUIManager.CodeEvent e = new NGUIManager.CodeEvent { name = name, messageTarget = target, message = message };
		if (on != null) e.activate = on;
		if (off != null) e.deactivate = off;
		m.codeEvents.Add(e);
		return e;
	}

	// Screens start hidden; a tween event fades the panel in (and may hide a screen beneath).
	static T UiScreen<T>(string name, NGUIManager m, string tweenEvent = "", GameObject hides = null) where T : NGUIScreen_Base
	{
		// Each screen is an inactive child of the NGUIManager's object. A UIPanel is added before
		// the screen component.
		GameObject obj = UiObj(name, m.gameObject, false);
		UIPanel panel = obj.AddComponent<UIPanel>();
		T screen = obj.AddComponent<T>();
		screen.onEnableTweenEvent = tweenEvent;
		// With the default empty tweenEvent no code event is made. Otherwise one event of that
		// name shows this panel and, when hides is set, deactivates that object: "WorldsScreen_In"
		// shows the worlds panel and hides LaunchScreen.
		if (tweenEvent != "")
			UiEvent(m, tweenEvent, null, hides != null ? new[] { hides } : null).showPanels = new[] { panel };
		return screen;
	}

	static NGUIScreen_Base UiPlainScreen(string name, NGUIManager m, string title, GameObject hides)
	{
		// The event name is built from the screen name, e.g. "OptionsScreen_In", and the title
		// label becomes "OptionsScreenTitle".
		NGUIScreen_Base screen = UiScreen<NGUIScreen_Base>(name, m, name + "_In", hides);
		UiLabel(name + "Title", screen.gameObject, title);
		return screen;
	}

	static void BuildUI(GameObject nguiCamera, GameState game)
	{
		// The manager sits on the NGUI camera, so every screen made through UiScreen becomes a
		// child of that camera object.
		NGUIManager m = nguiCamera.AddComponent<NGUIManager>();

		// Launch screen: splash, then the menu with mode buttons, status line and news.
		NGUIScreen_Launch launch = m.screen_Launch = UiScreen<NGUIScreen_Launch>("LaunchScreen", m);
		// Splash and LaunchMenu both start inactive. The "SplashScreen_Fade" event turns on the
		// menu and sends "OnSplashScreenDone" to the launch screen object.
		launch.splashScreen = UiObj("Splash", launch.gameObject, false);
		launch.splashScreenLabel = UiLabel("LoadingLabel", launch.splashScreen);
		GameObject menu = UiObj("LaunchMenu", launch.gameObject, false);
		GameObject modes = launch.modeListContainerGrid = UiObj("ModeList", menu);
		modes.AddComponent<UIGrid>();
		launch.modeList = modes.AddComponent<NGUI_ListPopulator>();
		launch.modeButtonPrefabObject = UiPrefab("ModeButton");
		// The mode button row builds its "modename" label by hand rather than through UiLabel, so
		// it can carry a Localizer next to its UILabel.
		GameObject modeName = UiObj("modename", launch.modeButtonPrefabObject);
		modeName.AddComponent<Localizer>();
		modeName.AddComponent<UILabel>();
		// The status label is stored in no field; only its name "GameStatus_msg" identifies it.
		UiLabel("GameStatus_msg", menu);
		GameObject news = launch.newsRootObj = UiObj("News", menu);
		// The "FetchingNews" label starts hidden, while the news list beside it starts active.
		launch.fetchingNewsLabel = UiLabel("FetchingNews", news, "", false);
		GameObject newsList = UiObj("NewsList", news);
		newsList.AddComponent<UIGrid>();
		launch.latestNewsList = newsList.AddComponent<NGUI_ListPopulator>();
		// Each news row has "headline" and "text" labels. The populator is given the launch screen
		// object as rowClickTarget and "OnNewsItemClicked" as rowClickFunction.
		launch.latestNewsList.rowPrefab = UiPrefab("NewsRow", "headline", "text");
		launch.latestNewsList.rowClickTarget = launch.gameObject;
		launch.latestNewsList.rowClickFunction = "OnNewsItemClicked";
		UiEvent(m, "SplashScreen_Fade", new[] { menu }, null, launch.gameObject, "OnSplashScreenDone");

		// Menu screens opened from the launch menu cover it.
		NGUIScreen_Worlds worlds = UiScreen<NGUIScreen_Worlds>("WorldsScreen", m, "WorldsScreen_In", launch.gameObject);
		m.screen_Worlds = worlds;
		UiLabel("WorldsTitle", worlds.gameObject, "Choose A World");
		GameObject worldList = UiObj("WorldList", worlds.gameObject);
		worldList.AddComponent<UIGrid>();
		worlds.worldList = worldList.AddComponent<NGUI_ListPopulator>();
		worlds.worldButtonPrefab = UiPrefab("WorldButton", "worldname");
		// Player, options and editor screens share one layout: a title label, plus an "_In" event
		// that shows the panel and hides the launch screen.
		m.screen_Player = UiPlainScreen("PlayerScreen", m, "Ship Configuration", launch.gameObject);
		m.screen_Options = UiPlainScreen("OptionsScreen", m, "Options", launch.gameObject);
		m.screen_Editor = UiPlainScreen("EditorScreen", m, "World Editor", launch.gameObject);
		// "EditorScreen_Activate" switches the editor screen on and the launch screen off
		// directly, without showing a panel.
		UiEvent(m, "EditorScreen_Activate", new[] { m.screen_Editor.gameObject }, new[] { launch.gameObject });

		// Objectives panel (game-over screen and pause menu) and the level-up screen it opens.
		NGUIScreen_ObjectivesPanel objectives = m.screen_Objectives = UiScreen<NGUIScreen_ObjectivesPanel>("ObjectivesPanel", m);
		GameObject objPanel = objectives.gameObject;
		// The objectives panel has three objective labels, Objective0 to Objective2.
		objectives.objectiveLabels = new[] { UiLabel("Objective0", objPanel), UiLabel("Objective1", objPanel), UiLabel("Objective2", objPanel) };
		objectives.levelLabel = UiLabel("LevelLabel", objPanel);
		objectives.abilitiesLabel = UiLabel("AbilitiesLabel", objPanel);
		objectives.objectivesCenterObj = UiObj("ObjectivesCenter", objPanel);
		// The level-up screen is built as its own screen with no tween event, and the objectives
		// panel holds a reference to it.
		NGUIScreen_Levelup levelup = objectives.levelupScreen = UiScreen<NGUIScreen_Levelup>("LevelupScreen", m);
		objectives.levelupLabel = UiLabel("LevelupLabel", levelup.gameObject);
		levelup.nextBtn = UiButton("LevelupNextBtn", levelup.gameObject, "Next");

		// Game-over screen; its buttons show at the end of the death sequence.
		NGUIScreen_GameOver over = m.screen_GameOver = UiScreen<NGUIScreen_GameOver>("GameOverScreen", m);
		GameObject overObj = over.gameObject;
		over.objectivesPanel = objectives;
		over.scoreLabel = UiLabel("ScoreLabel", overObj);
		UiLabel("HighscoreLabel", overObj);
		// RunInfo starts hidden. "DeathScreen_Left_Activate" shows it and hides Play Again and
		// Home, and "DeathScreen_RestartBtn_Activate" shows those two buttons again.
		// "DeathScreen_Right_Activate" shows the objectives panel.
		GameObject runInfo = UiObj("RunInfo", overObj, false);
		over.endGameEpitaph = UiLabel("EpitaphLabel", runInfo);
		over.endGameRunStatsLabel = UiLabel("RunStatsLabel", runInfo);
		over.endGameRunStatsLabel.gameObject.AddComponent<UIPlayTween>();
		over.rankLabel = UiLabel("RankLabel", overObj);
		over.rankLabel.gameObject.AddComponent<UIPlayTween>();
		over.countdownLabel = UiLabel("CountdownLabel", overObj);
		// Configure Ship starts hidden; its click handler calls EnableScreen on the player screen.
		over.configureShipBtn = UiButton("ConfigureShipBtn", overObj, "Configure Ship", false);
		UIEventListener.Get(over.configureShipBtn).onClick = delegate { m.screen_Player.EnableScreen(); };
		over.leaderboardBtn = UiButton("LeaderboardBtn", overObj, "Leaderboards");
		over.playAgainBtn = UiButton("PlayAgainBtn", overObj, "Play Again", false);
		// The Home button is kept in no field; it is reached only through the death-screen events'
		// arrays.
		GameObject homeBtn = UiButton("HomeBtn", overObj, "Home", false);
		UiEvent(m, "DeathScreen_Left_Activate", new[] { runInfo }, new[] { over.playAgainBtn, homeBtn });
		UiEvent(m, "DeathScreen_Right_Activate", new[] { objPanel });
		UiEvent(m, "DeathScreen_RestartBtn_Activate", new[] { over.playAgainBtn, homeBtn });
		// "DoHighscoreAnim" is registered with no objects to switch and no message.
		UiEvent(m, "DoHighscoreAnim");

		// Leaderboards, opened from the game-over screen.
		NGUIScreen_Leaderboards lb = m.screen_Leaderboards = UiScreen<NGUIScreen_Leaderboards>("LeaderboardsScreen", m, "LeaderboardsScreen_In");
		// The leaderboard content lives under LeaderboardRoot, which starts inactive inside the
		// screen object.
		GameObject root = lb.screenRoot = UiObj("LeaderboardRoot", lb.gameObject, false);
		lb.leaderboardTitleLabel = UiLabel("LeaderboardTitle", root);
		lb.modeLabel = UiLabel("LeaderboardWorld", root);
		lb.timeLeftLabel = UiLabel("LeaderboardTimeLeft", root);
		lb.daySelectorRoot = UiObj("DaySelector", root);
		lb.prevDayButton = UiButton("PrevDayBtn", lb.daySelectorRoot, "<");
		lb.dayLabel = UiLabel("DayLabel", lb.daySelectorRoot);
		lb.nextDayButton = UiButton("NextDayBtn", lb.daySelectorRoot, ">");
		lb.prevModeBtn = UiButton("PrevModeBtn", root, "<<");
		lb.nextModeBtn = UiButton("NextModeBtn", root, ">>");
		// Only the mode buttons get click handlers here, calling BrowseLeft and BrowseRight. The
		// day buttons get none.
		UIEventListener.Get(lb.prevModeBtn).onClick = delegate { lb.BrowseLeft(); };
		UIEventListener.Get(lb.nextModeBtn).onClick = delegate { lb.BrowseRight(); };
		GameObject scroll = UiObj("ScoreScroll", root);
		scroll.AddComponent<UIScrollView>();
		GameObject board = UiObj("ScoreList", scroll);
		board.AddComponent<UIGrid>();
		lb.list_Board = board.AddComponent<NGUI_ListPopulator>();
		lb.list_Board.rowPrefab = UiPrefab("ScoreRow", "ranklabel", "username", "score");
		// Each score row template gets an avatar UITexture nested two levels down, under "Avatar
		// BG".
		UiObj("steamavatar", UiObj("Avatar BG", lb.list_Board.rowPrefab)).AddComponent<UITexture>();
		lb.leaderboardStatusLabel = UiLabel("LeaderboardStatus", root);

		// In-round HUD with its pause menu.
		GameHUD hud = m.gameHUD = UiScreen<GameHUD>("GameHUD", m);
		// The pause menu starts hidden. "Pause_Activate" shows it together with the objectives
		// panel that the game-over screen also uses, and "Pause_Deactivate" hides both.
		GameObject pause = UiObj("PauseMenu", hud.gameObject, false);
		UiLabel("PauseTitle", pause, "PAUSED");
		hud.resumeButton = UiButton("ResumeBtn", pause, "Resume");
		UiEvent(m, "Pause_Activate", new[] { pause, objPanel });
		UiEvent(m, "Pause_Deactivate", null, new[] { pause, objPanel });

		// Login dialog (not opened at start-up).
		NGUIScreen_Login login = m.screen_Login = UiScreen<NGUIScreen_Login>("LoginScreen", m);
		UiLabel("LoginTitle", login.gameObject, "Account Login");
		// The username, password and message labels are stored in no field; only their names
		// identify them.
		UiLabel("Login_Username", login.gameObject);
		UiLabel("Login_Password", login.gameObject);
		UiLabel("Login_Msg", login.gameObject);
		login.login_btn = UiButton("Login_Btn", login.gameObject, "Login");
		login.offline_btn = UiButton("Login_Offline", login.gameObject, "Play Offline");
		UiEvent(m, "DeactivateLoginDialog", null, new[] { login.gameObject });

		// Generic dialog, above the other screens.
		NGUIScreen_GenericDialog dialog = m.genericDialog = UiScreen<NGUIScreen_GenericDialog>("GenericDialog", m);
		dialog.title = UiLabel("DialogTitle", dialog.gameObject);
		dialog.msg = UiLabel("DialogMsg", dialog.gameObject);
		// The input prompt and input box start hidden. The OK, NO and CANCEL buttons share the
		// DialogButtons grid.
		dialog.inputPrompt = UiLabel("DialogInputPrompt", dialog.gameObject, "", false);
		dialog.inputBox = UiObj("DialogInput", dialog.gameObject, false).AddComponent<UIInput>();
		GameObject buttons = UiObj("DialogButtons", dialog.gameObject);
		dialog.buttonGrid = buttons.AddComponent<UIGrid>();
		dialog.okButton = UiButton("DialogOK", buttons, "OK");
		dialog.noButton = UiButton("DialogNo", buttons, "NO");
		dialog.cancelButton = UiButton("DialogCancel", buttons, "CANCEL");

		// Banner for a user world, and the tutorial highlight.
		m.userWorldMsg = UiObj("UserWorldMsg", nguiCamera, false);
		m.userWorldNameLabel = UiLabel("UserWorld_Name", m.userWorldMsg);
		m.userWorldAuthorLabel = UiLabel("UserWorld_Author", m.userWorldMsg);
		m.highlight = UiObj("ScreenHighlight", nguiCamera, false);
		m.highlightLabel = UiLabel("Highlight_Msg", m.highlight);

		// HUD prefab with the full-screen fade.
		GameObject hudPrefab = GameObject.CreatePrefab("RaceTheSunHUD");
		RaceTheSunHUD rtsHud = game.mHudTemplate = hudPrefab.AddComponent<RaceTheSunHUD>();
		rtsHud.mFadeWhite = new Texture2D(1, 1);
		rtsHud.fadeManager = UiObj("ScreenFade", hudPrefab, false).AddComponent<ScreenFadeManager>();
	}
}
