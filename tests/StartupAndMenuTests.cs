// Start-up, launch menu, screens, dialogs, login, news and strings, and the news fetcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StartupAndMenuTests : GameTest
{
	/// <summary>
	/// Looked up on every access instead of being stored, so a test that calls Restart never keeps
	/// using a manager reference taken before the restart.
	/// </summary>
	static NGUIManager Ui { get { return NGUIManager.Instance(); } }

	/// <summary>
	/// GameObject.Find only returns active objects, so this throws a NullReferenceException when
	/// the named label is missing or hidden, and the assertion that uses it fails.
	/// </summary>
	static string Text(string label)
	{
		return GameObject.Find(label).GetComponent<UILabel>().text;
	}

	[Fact]
	public void StartupReachesTheLaunchMenu()
	{
		// Set to true first, so the later check that it is false shows that the start-up sequence
		// itself cleared it.
		NGUIScreen_Launch.showingLaunchScreen = true;
		Run("wait 6");
		Assert.Contains("label LoadingLabel: Loading....", Output);
		Assert.True(GameState.loadSequenceDone);
		Assert.False(NGUIScreen_Launch.showingLaunchScreen);
		Assert.False(Ui.screen_Launch.splashScreen);
		// Parallel arrays: buttons[i] must show texts[i]. The names carry the menu position, and
		// position 2, the editor button, is expected to be absent outside the editor.
		string[] buttons = { "0_menu_play", "1_menu_ship", "3_menu_options" };
		string[] texts = { "Play", "Ship", "Options" };
		for (int i = 0; i < buttons.Length; i++)
			Assert.Equal(texts[i], GameObject.Find(buttons[i]).GetComponentInChildren<UILabel>().text);
		Assert.Null(GameObject.Find("2_menu_editor"));
		// The first button must hold the selection, so controller navigation starts on Play.
		Assert.Same(GameObject.Find("0_menu_play"), UICamera.selectedObject);
		Assert.False(UICamera.disableInput);
		// Only the ending is checked, so any text may come before the version.
		Assert.EndsWith(". Version: 1.01", Text("GameStatus_msg"));
		Assert.DoesNotContain("Error:", Output);
		Assert.DoesNotContain("Exception", Output);

		// In the editor the Editor button joins them.
		Restart(editor: true);
		Run("wait 6");
		Assert.Equal("Editor", GameObject.Find("2_menu_editor").GetComponentInChildren<UILabel>().text);
	}

	[Fact]
	public void LaunchButtonsOpenTheirScreensAndMenuBackReturnsAfterTheSaveResetNotice()
	{
		// A save of another version is reset, and the notice holds the launch menu until its OK is clicked.
		PlayerPrefs.SetInt("gameversion", 7);
		// Level 6 is stored, and the assertion below expects level 1, which shows that the stored
		// stats were discarded and not loaded.
		PlayerPrefs.SetInt(PlayerStats.STATNAME_LEVEL, 6);
		try
		{
			Run("wait 6");
			Assert.Equal(1, game.mStats.Level);
			Assert.Equal(StringManager.GetString("promptHdr_SaveFileReset", false), Text("DialogTitle"));
			Assert.Equal(StringManager.GetString("promptMsg_SaveFileReset", false), Text("DialogMsg"));
			// After another second the notice is still up, which shows it waits for OK instead of
			// timing out.
			Run("wait 1");
			Assert.True(Ui.DialogIsActive());
			Run("click DialogOK");
			Assert.False(Ui.DialogIsActive());
			Assert.Same(Ui.screen_Launch, NGUIManager.TopMostScreen());
		}
		finally
		{
			// The flag is static and outlives this test, so it is cleared even when an assertion
			// above failed.
			SaveGame.saveVersionWasReset = false;
		}
		// Each entry holds the button to click, the screen expected on top afterwards, and the
		// "name: text" part of the label line expected in the output.
		var walk = new[] { ("0_menu_play", Ui.screen_Worlds, "WorldsTitle: Choose A World"),
			("1_menu_ship", Ui.screen_Player, "PlayerScreenTitle: Ship Configuration"), ("3_menu_options", Ui.screen_Options, "OptionsScreenTitle: Options") };
		foreach (var (button, screen, title) in walk)
		{
			// Cleared on each pass, so the Contains check below only sees labels drawn for this
			// button.
			ClearOutput();
			Run("click " + button, "wait 1");
			Assert.Same(screen, NGUIManager.TopMostScreen());
			Assert.False(Ui.screen_Launch.gameObject.activeSelf);
			Assert.Contains("label " + title, Output);
			// Joystick1Button1 is the back input. Afterwards the opened screen must be inactive
			// and the launch menu must be on top again.
			Run("press Joystick1Button1", "wait 1");
			Assert.False(screen.gameObject.activeSelf);
			Assert.Same(Ui.screen_Launch, NGUIManager.TopMostScreen());
			// The Object-to-bool conversion is false for null, and Find skips inactive objects, so
			// this checks that the button is shown again for the next pass.
			Assert.True(GameObject.Find(button));
		}
	}

	[Fact]
	public void NewsListFillsFromTheServerAndARowOpensItsLink()
	{
		// The first start runs without a server and must end with the failure text in the fetching
		// label. Restart then gives a clean start with the server.
		WithServer(false, () => Run("wait 6"));
		Assert.Equal("Couldn't Load News.", Text("FetchingNews"));

		Restart();
		ClearOutput();
		WithServer(true, () => Run("wait 6"));
		Assert.False(Ui.screen_Launch.fetchingNewsLabel.gameObject.activeSelf);
		Assert.Contains("label headline: First", Output);
		Assert.Contains("label headline: Second", Output);
		// Analytics is enabled only for the click, so the page view it records can be checked. The
		// finally block turns it off again even if the click throws.
		Analytics.isEnabled = true;
		try
		{
			// The row object named 1 is expected to open the second item's link, /b.
			Run("click 1");
		}
		finally
		{
			Analytics.isEnabled = false;
		}
		Assert.Contains("Opening URL: http://news.example/b", Output);
		Assert.Contains("page LatestNewsItem/http://news.example/b", Analytics.recorded);
	}

	[Fact]
	public void EveryDialogLayoutShowsItsButtonsAndCallsTheClickedOnesCallback()
	{
		Run("wait 6");
		NGUIScreen_GenericDialog d = Ui.genericDialog;
		// type, OK button text (null: hidden), No button text, Cancel shown
		var layouts = new (DialogType, string, string, bool)[] { (DialogType.OK, "OK", null, false), (DialogType.OK_CANCEL, "OK", null, true),
			(DialogType.YES_NO, "YES", "NO", false), (DialogType.YES_NO_CANCEL, "YES", "NO", true),
			(DialogType.YES_VIEW_CANCEL, "YES", "VIEW TERMS", true), (DialogType.CANCEL, null, null, true), (DialogType.NO_BUTTONS, null, null, false) };
		// Each callback writes the name of its own button, so the result can be compared directly
		// with the name of the button clicked.
		string called = null;
		foreach (var (type, ok, no, cancel) in layouts)
		{
			// Holds the expected visible buttons in the order OK, No, Cancel. The first one must
			// hold the selection.
			var buttons = new List<string>();
			Ui.Dialog("Title", "Message", type, () => called = "DialogOK", () => called = "DialogCancel", () => called = "DialogNo");
			Assert.True(NGUIManager.DrawingDialog());
			Assert.Equal(ok != null, d.okButton.activeSelf);
			Assert.Equal(no != null, d.noButton.activeSelf);
			Assert.Equal(cancel, d.cancelButton.activeSelf);
			if (ok != null)
			{
				buttons.Add("DialogOK");
				Assert.Equal(ok, d.okButton.GetComponentInChildren<UILabel>().text);
				// OK navigates right to No when No is shown, and otherwise to Cancel. For example,
				// YES_VIEW_CANCEL links to noButton and OK_CANCEL links to cancelButton.
				Assert.Same(no != null ? d.noButton : d.cancelButton, d.okButton.GetComponent<UIKeyNavigation>().onRight);
			}
			if (no != null)
			{
				buttons.Add("DialogNo");
				Assert.Equal(no, d.noButton.GetComponentInChildren<UILabel>().text);
			}
			if (cancel)
				buttons.Add("DialogCancel");
			// NO_BUTTONS leaves nothing to select or click, so that dialog is closed directly
			// before the next layout opens.
			if (buttons.Count > 0)
				Assert.Same(GameObject.Find(buttons[0]), UICamera.selectedObject);
			else
				Ui.DialogClose();

			foreach (string button in buttons)
			{
				called = null;
				// Each click closes the dialog, so it is reopened for every button. Resetting
				// called first stops a value left from the previous click from passing.
				Ui.Dialog("Title", "Message", type, () => called = "DialogOK", () => called = "DialogCancel", () => called = "DialogNo");
				Run("click " + button);
				Assert.Equal(button, called);
				Assert.False(NGUIManager.DrawingDialog());
			}
		}

	}

	[Fact]
	public void TheInputDialogStaysOpenShowingTheValidatorsMessageUntilTheNameIsValid()
	{
		Run("wait 6");
		GameState.USER_DEFAULT_WORLD_DIR = dataDir;	// every start sets it again
		// An empty taken.xml in the world folder is what makes the name "taken" refused below.
		File.WriteAllText(Path.Combine(dataDir, "taken.xml"), "");
		string accepted = null;
		// The validator's returned error is shown in place of the prompt while the dialog stays
		// open. accepted is only set when ValidateFileName passes.
		Ui.genericDialog.DoDialogWithInput("Save World", "Name your world:", true, true, name =>
		{
			string error;
			if (GameUtilities.ValidateFileName(name, out error))
				accepted = name;
			return error;
		}, null);
		Assert.Equal("Name your world:", Text("DialogInputPrompt"));
		// While the input field is shown, the message label is hidden and the prompt label carries
		// the text.
		Assert.False(Ui.genericDialog.msg.gameObject.activeSelf);
		// Each pair is the name to type and the text the prompt label must then show.
		var refused = new[] { ("", "Must choose a file name."), ("my.world", "Invalid Characters!"),
			("taken", "a file with that name already exists. Please pick another name:") };
		foreach (var (name, error) in refused)
		{
			Run("type DialogInput " + name, "click DialogOK");
			Assert.True(Ui.DialogIsActive());
			Assert.Equal(error, Text("DialogInputPrompt"));
		}
		// No refused name may reach accepted.
		Assert.Null(accepted);
		Run("type DialogInput fresh", "click DialogOK");
		Assert.False(Ui.DialogIsActive());
		Assert.Equal("fresh", accepted);

		// A plain dialog afterwards shows its message and OK no longer goes through the validator.
		accepted = null;
		Ui.Dialog("Title", "Message");
		Assert.Null(GameObject.Find("DialogInput"));
		Assert.Equal("Message", Text("DialogMsg"));
		Run("click DialogOK");
		Assert.False(Ui.DialogIsActive());
		Assert.Null(accepted);
	}

	[Fact]
	public void TheLoginDialogLogsInThroughTheAccountServerOrGoesOffline()
	{
		// The private static sInstance field is set to null here and again in the finally block,
		// so no user object from another test carries its login state into or out of this one.
		FieldInfo user = typeof(CylelinUser).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static);
		user.SetValue(null, null);
		// The stored credentials are expected to prefill the username and password fields.
		PlayerPrefs.SetString("cylelin_username", "pilot");
		PlayerPrefs.SetString("cylelin_password", "wrong");
		try
		{
			WithServer(true, () =>
			{
				Run("wait 6");
				Ui.screen_Login.EnableScreen();
				Assert.Equal("pilot", Text("Login_Username"));
				Assert.Equal("wrong", Text("Login_Password"));
				Assert.Equal("Please Login:", Text("Login_Msg"));
				Assert.Same(GameObject.Find("Login_Btn"), UICamera.selectedObject);

				// The wrong password yields the failure message and the RegisterDialog state.
				// Typing the right one then logs in and stores the new password in PlayerPrefs.
				Run("click Login_Btn", "wait 0.1");
				Assert.Equal("Login failed: wrong username or password.", Text("Login_Msg"));
				Assert.Equal(LoginState.RegisterDialog, CylelinUser.Instance().loginState);

				Run("type Login_Password skyward", "click Login_Btn", "wait 0.1");
				Assert.Equal("Logged in as pilot.", Text("Login_Msg"));
				Assert.Equal(LoginState.LoggedIn, CylelinUser.Instance().loginState);
				Assert.Equal("skyward", PlayerPrefs.GetString("cylelin_password"));
				Assert.False(game.sessionPlayOffline);
			});

			// Offline closes the dialog, and the screens hear that login finished.
			ClearOutput();
			Run("click Login_Offline");
			Assert.False(Ui.screen_Login.gameObject.activeSelf);
			Assert.True(game.sessionPlayOffline);
			Assert.False(CylelinUser.Instance().drawingLoginDialog);
			Assert.Contains("Post login dialogs", Output);
		}
		finally
		{
			user.SetValue(null, null);
		}
	}

	[Fact]
	public void StringsLoadForTheLanguageLocalizerLabelsRefreshAndHintsShowForThreeSeconds()
	{
		// French is stored, but after start-up only English strings are loaded and the preference
		// is rewritten to English.
		PlayerPrefs.SetInt("language", (int)SystemLanguage.French);
		Run("wait 6");
		Assert.Contains("strings for English", Output);
		Assert.Equal((int)SystemLanguage.English, PlayerPrefs.GetInt("language"));
		UILabel play = GameObject.Find("0_menu_play").GetComponentInChildren<UILabel>();

		// A hidden label picks up reloaded strings.
		Run("click 1_menu_ship", "wait 1");
		Assert.False(play.gameObject.activeInHierarchy);
		// The label is set to "stale" while inactive in the hierarchy, and the reload must still
		// restore "Play".
		play.text = "stale";
		StringManager.LoadStrings(SystemLanguage.English);
		Assert.Equal("Play", play.text);

		// Back, then Play, then the basic world, to enter play, where the HUD message label
		// exists.
		Run("press Joystick1Button1", "wait 1", "click 0_menu_play", "wait 1", "click world_Basic", "wait 1");
		UILabel message = game.mPlayer.hudObj.messageLabel;
		Assert.Contains("label PlayerMessage: Left/Right To Steer", Output);
		// The hint replaces the message text. It is visible at 2.9 seconds and hidden at 3.1,
		// which brackets three seconds.
		HintManager.TryHint(HintType.Jump);
		Assert.Equal(StringManager.GetString("Gameplay_Hint_Jump", false), message.text);
		Run("wait 2.9");
		Assert.True(message.gameObject.activeSelf);
		Run("wait 0.2");
		Assert.False(message.gameObject.activeSelf);
	}

	/// <summary>
	/// Records what each callback receives. The image callback does nothing, which is why
	/// item.texture is expected to stay null.
	/// </summary>
	class NewsCatcher : LatestNewsListener
	{
		public List<NewsItem> items;
		public string failure;
		public void OnNewsRetrieved(List<NewsItem> newsItems) { items = newsItems; }
		public void OnNewsLoadedImage(int newsItemIndex, Texture2D image) { }
		public void OnNewsFailed(string errorCode) { failure = errorCode; }
	}

	[Fact]
	public void TheNewsFetcherPostsProductAndSkuAndParsesTheList()
	{
		// A listener on a free local port answers exactly two requests in order: the JSON list
		// first, then an empty body.
		int port = FreePort();
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		string posted = null;
		// the list, then an empty body
		string[] bodies = { "[{\"id\":\"7\",\"headline\":\"H\",\"text\":\"T\",\"linkurl\":\"http://l\",\"imageurl\":\"http://i\"},"
			+ "{\"id\":\"8\",\"headline\":\"H2\",\"text\":\"T2\",\"linkurl\":\"http://l2\",\"imageurl\":\"\"}]", "" };
		Task serve = Task.Run(() =>
		{
			foreach (string answer in bodies)
			{
				HttpListenerContext c = server.GetContext();
				// Overwritten on each request, so it ends up holding the second request's body.
				// Both requests post the same product and sku.
				posted = new StreamReader(c.Request.InputStream).ReadToEnd();
				byte[] body = Encoding.UTF8.GetBytes(answer);
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		});
		// Separate catchers keep the list result and the empty-body result apart.
		NewsCatcher catcher = new NewsCatcher(), empty = new NewsCatcher();
		try
		{
			NewsFetcher.Get("http://127.0.0.1:" + port + "/news", "rts", "sku 1", 10f, catcher);
			// Each Get is followed by two engine steps, which the test relies on to finish the
			// request and deliver its callback before the next Get.
			EngineLoop.Step();
			EngineLoop.Step();
			NewsFetcher.Get("http://127.0.0.1:" + port + "/news", "rts", "sku 1", 10f, empty);
			EngineLoop.Step();
			EngineLoop.Step();
			// The five-second timeout keeps a stuck server from blocking the test. server.Stop in
			// the finally block releases a pending GetContext.
			serve.Wait(5000);
		}
		finally
		{
			server.Stop();
		}
		// Form encoding turns the space in "sku 1" into %20.
		Assert.Equal("product=rts&sku=sku%201", posted);
		Assert.Null(catcher.failure);
		Assert.Equal(2, catcher.items.Count);
		NewsItem item = catcher.items[0];
		Assert.Equal(new[] { "7", "H", "T", "http://l", "http://i" }, new[] { item.iD, item.title, item.description, item.clickURL, item.imageURL });
		Assert.Null(item.texture);
		Assert.Equal("H2", catcher.items[1].title);
		// An empty body must end in OnNewsFailed. The error code itself is not checked.
		Assert.NotNull(empty.failure);
	}

	[Fact]
	public void TheScreenStackGivesSelectionBackAndMenuBackLeavesOnlyMenuScreens()
	{
		Run("wait 6");
		GameObject ship = GameObject.Find("1_menu_ship");
		// This press is expected to move the selection from Play to Ship.
		Run("press JoystickButton10");
		Assert.Same(ship, UICamera.selectedObject);

		// A dialog over the menu takes the selection and gives it back when it closes.
		Ui.Dialog("Title", "Message");
		Assert.Same(Ui.genericDialog, NGUIManager.TopMostScreen());
		Assert.Same(Ui.genericDialog.okButton, UICamera.selectedObject);
		Run("click DialogOK");
		Assert.Same(Ui.screen_Launch, NGUIManager.TopMostScreen());
		Assert.Same(ship, UICamera.selectedObject);

		// MenuBack does not leave the launch menu.
		Run("wait 0.5", "press Joystick1Button1");
		Assert.True(Ui.screen_Launch.gameObject.activeSelf);

		// MenuAction clicks the selection; the screen fades in while input is held for a moment.
		Run("press Return");
		Assert.Same(Ui.screen_Player, NGUIManager.TopMostScreen());
		Assert.True(UICamera.disableInput);
		// Back pressed during the fade has no effect: the Player screen stays on top.
		Run("press Joystick1Button1");
		Assert.Same(Ui.screen_Player, NGUIManager.TopMostScreen());
		Run("wait 0.5");
		Assert.False(UICamera.disableInput);
		Assert.Equal(1f, Ui.screen_Player.GetComponent<UIPanel>().alpha);
		Assert.False(Ui.screen_Launch.gameObject.activeSelf);

		// Back on the launch menu its remembered selection returns.
		NGUIManager.SetSelectedObject(null);
		Run("press Joystick1Button1");
		Assert.Same(Ui.screen_Launch, NGUIManager.TopMostScreen());
		Assert.False(Ui.screen_Player.gameObject.activeSelf);
		Assert.Same(ship, NGUIManager.SelectedObject());
	}

	[Fact]
	public void MissingStringsFallBackVisiblyOrLeaveTheLabelAlone()
	{
		// With true, a missing key comes back in brackets; with false it comes back as null.
		StringManager.LoadStrings(SystemLanguage.English);
		Assert.Equal("[no_such_key]", StringManager.GetString("no_such_key", true));
		Assert.Null(StringManager.GetString("no_such_key", false));
		// The check expects a real newline between "XP." and "Level" in the loaded text.
		Assert.Contains("XP.\nLevel", StringManager.GetString("explain_tasks", false));

		// The Localizer's key is missing, so reloading must leave the label's own text unchanged.
		GameObject obj = new GameObject("Caption");
		UILabel label = obj.AddComponent<UILabel>();
		label.text = "kept";
		obj.AddComponent<Localizer>().key = "no_such_key";
		StringManager.LoadStrings(SystemLanguage.English);
		Assert.Equal("kept", label.text);
	}
}
