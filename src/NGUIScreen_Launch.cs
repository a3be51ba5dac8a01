/*
 * Runs the launch menu and startup flow. DoStartupInit shows a splash with an animated loading
 * label and starts DoIntroDialogs. That coroutine waits for the load sequence, switches to offline
 * play, then runs the post-login steps: the news fetch and a save-reset notice.
 * FadeOutSplashScreen and OnSplashScreenDone end the splash, and the news listener callbacks fill
 * the news list and its click URLs. Menu buttons are cloned from a template into a grid, and the
 * status label is rebuilt by a static coroutine hosted on GameState.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text;

public class NGUIScreen_Launch : NGUIScreen_Base
, LatestNewsListener
{
	public GameObject modeButtonPrefabObject;
	public GameObject editorModeButton;


	public static bool showingLaunchScreen = true;
	
	public NGUI_ListPopulator latestNewsList;
	
	public NGUI_ListPopulator modeList;
	public GameObject modeListContainerGrid;

	public GameObject splashScreen;
	public UILabel splashScreenLabel;


	bool initialized = false;
	bool newsFetched = false;
	bool checkedVersion = false;
	

	public UILabel fetchingNewsLabel;
	public string[] newsClickURLs;
	public GameObject rightPanelMarker;
	public GameObject leftAnchor;
	public GameObject newsRootObj;
	public UITexture introtextureGUI;

	void Start()
	{
		if(!Game() && Application.isEditor)
		{
		}
	}
	
	void Update()
	{

	}
	
	void NotifyResolutionChange()
	{
	}
	
	public void DoStartupInit()
	{
		gameObject.SetActive(true);
		StartCoroutine(DoSplashScreenSequence());
		StartCoroutine(DoIntroDialogs());
	}

	
	public override void OnEnable()
	{
		UICamera.currentScheme = UICamera.ControlScheme.Controller;
		NotifyResolutionChange();
		

		if(!initialized)
		{
		  // On the first enable the template is moved to the scene root and hidden; from then on
		  // it only serves as the source for copies made by AddMenuButton.
		  modeButtonPrefabObject.transform.parent = null;
		  modeButtonPrefabObject.SetActive(false);
			UpdateMenuButtons();
		}
		
		
		UpdateStatusMessage();


		RaceTheSunHUD.UpdateBrassMonkeyLogoVisibility();
		initialized = true;

		base.OnEnable();
	}
	
	IEnumerator AnimateLoadingLabel()
	{
		StringBuilder loadingText = new StringBuilder(10);

		while(true) // never quits till killed
		{
			loadingText.Length = 0; // clears
			loadingText.Append("Loading");

			const int nDots = 5;
			// Each second adds a dot, from "Loading." to "Loading.....", then it starts over: a
			// 5-second cycle that runs until FadeOutSplashScreen stops it by name.
			for(int i = 0; i < nDots;++i)
			{
				loadingText.Append(".");

				// update to next dot
				splashScreenLabel.text = loadingText.ToString();
				yield return new WaitForSeconds(1.0f);
			}

			// reset
		}
	}

	IEnumerator DoSplashScreenSequence()
	{					

		yield return null;
		// Input stays blocked for the whole splash and is restored in FadeOutSplashScreen.
		UICamera.disableInput = true;
		splashScreen.SetActive(true);
		StartCoroutine("AnimateLoadingLabel");
	}

	public void FadeOutSplashScreen()
	{		
		UpdateStatusMessage();
		StopCoroutine("AnimateLoadingLabel");
		
		if(Debug.isDebugBuild)
		{
			Debug.Log("Fading out splash screen..");
		}
		UICamera.disableInput = false;
		NGUIManager.ActivateCodeEvent("SplashScreen_Fade"); 
	}

	public void OnSplashScreenDone()
	{
		Destroy(splashScreen);

		showingLaunchScreen = false;
	}

	public void OnNewsRetrieved(List<NewsItem> newsItems)
	{
		fetchingNewsLabel.gameObject.SetActive(false);
		
		newsFetched = true;
		// newsClickURLs is indexed in the same order as the list rows, so row i opens
		// newsClickURLs[i].
		newsClickURLs = new string[newsItems.Count];
		List<Hashtable> items = new List<Hashtable>();
		for (int i = 0; i < newsItems.Count; i++)
		{
			Hashtable item = new Hashtable();
			item["headline"] = newsItems[i].title;
			item["text"] = newsItems[i].description;
			item["image"] = newsItems[i].imageURL;
			newsClickURLs[i] = newsItems[i].clickURL;

			items.Add(item);
		}

		latestNewsList.SetListData(items);
	}

	public void OnNewsLoadedImage(int newsItemIndex, Texture2D image)
	{
	}

	public void OnNewsFailed(string errorCode)
	{
		fetchingNewsLabel.gameObject.SetActive(true);
		fetchingNewsLabel.text = "Couldn't Load News.";
	}

	public void OnNewsItemClicked(GameObject obj)
	{
		// Row objects must be named by their index, because int.Parse throws on any other name;
		// rows with no URL do nothing when clicked.
		int index = int.Parse(obj.name);
		if(newsClickURLs != null && newsClickURLs.Length > index && newsClickURLs[index] != null)
		{
			RaceTheSunHUD.Instance().DoOpenURL(newsClickURLs[index]);
			Analytics.TrackPageView("LatestNewsItem/" + newsClickURLs[index]);
		}
	}
	
	void PopulateNewsList()
	{
		GameState game = Game();
		
		List<Hashtable> newsItemsTables = new List<Hashtable>();
	
		string label = "rts";
		string sku = GameState.GetSkuCode();
		// Without a GameState, the list gets one fixed item instead of a network request.
		if(game)
		{
			fetchingNewsLabel.gameObject.SetActive(true);
			fetchingNewsLabel.text = "Loading News...";
			NewsFetcher.Get("http://news.example/LatestNews/GetLatestNews.php", label, sku, 10f, this);
			NewsFetcher.Instance().gameObject.transform.parent = GameState.Instance().persistentObjectRoot;

		}
		else
		{
			Hashtable item = new Hashtable();
			item["headline"] = "BIG NEWS ITEM!";
			item["text"] = "Hey, here's some really big news! Did you guys know Race The Sun is coming in August?!";
			item["image"] = "http://img715.imageshack.us/img715/556/racethesunscreenshot.png";
			newsItemsTables.Add(item);
			
			latestNewsList.SetListData(newsItemsTables);
		}
	}
	
	public void OnServerDateUpdated()
	{
		
	}

	void AddMenuButton(string key, string desc, int index, UIEventListener.VoidDelegate onClick)
	{
		GameObject obj = NGUITools.AddChild(modeListContainerGrid, modeButtonPrefabObject);
		obj.SetActive(true);
		// Named as index and key, e.g. "3_menu_options". The Localizer key lets the label follow
		// language changes, while the text is set now for the current language.
		obj.name = index + "_" + key;
		UIEventListener.Get(obj).onClick += onClick;
		
		Transform modeName = obj.transform.FindChild("modename");
		if(modeName)
		{
			modeName.gameObject.GetComponent<Localizer>().key = key;
			modeName.gameObject.GetComponent<UILabel>().text = StringManager.GetString(key, true);
		}
		else
		{
			Debug.LogError("Couldn't find labels inside mode button prefab.");
		}
	}
	
	
	public void UpdateMenuButtons()
	{
		bool editorMode = true;
		
		// The editor entry is added only when running in the editor, and never in the demo or a
		// web player.
		if(RaceTheSunHUD.IsDemo() || Application.isWebPlayer)
		{
			editorMode = false;
		}
		
		if(!Application.isEditor)
			editorMode = false;

		bool hasQuitButton = true;
		hasQuitButton = false;

		// Existing buttons are deleted first so each call rebuilds the list instead of adding
		// duplicates; the grid is then re-laid out and key navigation set up.
		NGUIManager.DeleteAllChildren(modeListContainerGrid);
		AddMenuButton("menu_play", "Play the base game and additional workshop levels!", 0, OnClickedPlayButton);
		
		AddMenuButton("menu_ship", "Configure your ship's upgrades and decals", 1, OnClickedPlayerShipButton);
		if(editorMode)
		{
			AddMenuButton("menu_editor", "Play and create your own Race the Sun levels!", 2, OnClickedEditorButton);
		}
		AddMenuButton("menu_options", "Configure various game options", 3, OnClickedOptionsButton);
		if(hasQuitButton)
		{
			AddMenuButton("menu_exit", string.Empty, 4, OnClickedQuitButton);
		}
		modeListContainerGrid.GetComponent<UIGrid>().Reposition();

		modeList.SetupKeys();
	}

	public override GameObject GetDefaultSelectedButton()
	{
		if(modeListContainerGrid.transform.childCount > 0)
		{
			return modeListContainerGrid.transform.GetChild(0).gameObject;
		}

		return null;
	}
	
	void OnClickedPlayerShipButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Player.EnableScreen();
	}
	
	void ModWorldLaunched()
	{
		NGUIManager.Instance().DialogClose();
	}
	
	void ModWorldDownloadFailed(string failReason)
	{
		NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Failed", true), failReason, DialogType.OK, null, null, null);
	}
	
	void OnClickedPlayButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Worlds.EnableScreen();
	}
	
	void OnClick_VisitWorkshop(GameObject obj)
	{
	}
	
	void OnClickedEditorButton(GameObject sourceObj)
	{
		NGUIManager.ActivateCodeEvent("EditorScreen_Activate");
	}
	
	void OnClickedOptionsButton(GameObject sourceObj)
	{
		NGUIManager.Instance().screen_Options.EnableScreen();
	}
	
	void OnClickedQuitButton(GameObject sourceObj)
	{
		// The confirm callback runs only on OK; Cancel has no callback.
		NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_ExitGame", true), StringManager.GetString("promptMsg_ExitGame", true), DialogType.OK_CANCEL, delegate()
		{
			// some platforms need to remove a helper object on destroy
			GameObject brassDestroyHelper = GameObject.Find("BrassMonkeyPrefab");
			if(brassDestroyHelper)
			{
				DestroyImmediate(brassDestroyHelper);
			}
			
			StartCoroutine(DoQuitSequence());
		}, null, null );
	}
	
	IEnumerator DoQuitSequence()
	{
		yield return new WaitForSeconds(0.5f);
		Application.Quit();
	}
	
	public void NotifyLoginChange()
	{
		UpdateStatusMessage();
	}
	
	public static void UpdateStatusMessage(float delay = 0)
	{
		// A static method has no MonoBehaviour to run on, so the coroutine is hosted on the
		// GameState instance, which must exist at call time.
		GameState.Instance().StartCoroutine(UpdateStatusMsgDelayed(delay));
	}
	
	static IEnumerator UpdateStatusMsgDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		string loggedInState = string.Empty;
		if(GameState.Instance() != null && Platform.IsInitialized())
		{
			loggedInState = Platform.GetStatusMessage();
			// Example: a status S gives "S. Version: V"; an empty status leaves just "Version: V".
			if(loggedInState.Length > 0)
			{
				loggedInState += ". ";
			}
		}
		
		string version = GameState.VersionString;
		string versionSuffix = string.Empty;
		NGUIManager.UpdateLabel("GameStatus_msg", loggedInState + "Version: " + version + versionSuffix);
	}
	
	IEnumerator DoIntroDialogs()
	{
		Debug.Log("DoIntroDialogs");
		// Polls once per frame until loading has finished.
		while(!GameState.loadSequenceDone)
			yield return null;
		
		Game().sessionPlayOffline = true; // work in 'offline mode'
		
		OnNotifyLoginFinished();
		yield break;
	}
	
	public void OnNotifyLoginFinished()
	{
		CylelinUser user = CylelinUser.Instance();
		
		bool loggedInCylelin = user.loginState == LoginState.LoggedIn;
		loggedInCylelin = true; // use platform login
		if(loggedInCylelin)
		{
			StartCoroutine(PostLoginDialogs());
		}
		else
		{
			if(Debug.isDebugBuild)
			{
				if(Platform.IsInitialized())
				{
					if(Platform.IsSignedIn().HasValue)
					{
						Debug.Log("logged in state: " + Platform.IsSignedIn().Value);
					}
				}
				else
				{
					Debug.Log("Platform is NOT yet initialized..");
				}
			}
		}
		
	}
	
	IEnumerator PostLoginDialogs()
	{
		Debug.Log("Post login dialogs");
		
		// dependent on the platform, see if the news widget macthes
		if(!newsFetched && Platform.IsInitialized())
		{
			if(Platform.SupportsLatestNews())
			{
				PopulateNewsList();
			}
			else
			{
				newsRootObj.SetActive(false);
			}
		}
		else
		{
			newsRootObj.SetActive(false);
		}

		Debug.Log("Finished version check. Checking save file version...");
		
		// The post-login steps end only after the save-reset notice has been dismissed.
		yield return StartCoroutine(CheckFileSaveReset());
		RaceTheSunHUD.UpdateBrassMonkeyLogoVisibility();
	}
	
	
	IEnumerator CheckFileSaveReset()
	{

		if(SaveGame.saveVersionWasReset)
		{
			NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_SaveFileReset", true), StringManager.GetString("promptMsg_SaveFileReset", true), DialogType.OK, null, null, null);
			// Waits frame by frame until the dialog closes, so the caller's next step does not run
			// under it.
			while(NGUIManager.Instance().DialogIsActive())
			{
				yield return null;
			}
		}
	}

	IEnumerator CheckForNewVersion()
	{
		GameState game = Game();
		if(game == null || checkedVersion)
			yield break;
		
		NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_CheckUpdate", true), StringManager.GetString("promptMsg_Wait", true), DialogType.NO_BUTTONS, null, null, null);
		NGUIManager.Instance().DialogClose(); // close once the dialog box is no longer needed
		// When a newer version is available, OK opens the account page in a browser; Cancel does
		// nothing.
		if(game.bNewVersionAvailable)
		{
			NGUIManager.Instance().Dialog(StringManager.GetString("promptHdr_Update", true), StringManager.GetString("promptMsg_Update", true), DialogType.OK_CANCEL, delegate()
			{
				RaceTheSunHUD.Instance().DoOpenURL("http://account.example/my-account");
			}, null, null);
		}
		
		// Holds the coroutine until no dialog is being drawn.
		while(NGUIManager.DrawingDialog())
		{
			yield return null;
		}
	}
	
	
}
