/*
 * Shows a paged leaderboard for one world. TryInitWithWorld signs in and fetches server info if
 * needed, then builds the list of board modes: daily and all-time, plus friends variants when the
 * platform has a friends list. It then runs RefreshLeaderboardSequence and waits on the shared
 * refreshingLeaderboard flag while a cancelable loading dialog is up. Each later change (day
 * arrows, browsing modes, the next/back rows, a server date reset) adjusts rankIndex,
 * list_skip_current, dailyBoardDaysOffset or currentMasterFilterIndex and restarts that coroutine
 * by name. The coroutine downloads one page starting at rankIndex and rebuilds the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIScreen_Leaderboards : NGUIScreen_Base
{
	public GameObject screenRoot;	
	public GameObject scoresPage;

	public UILabel timeLeftLabel;

	public GameObject nextDayButton, prevDayButton;
	public UILabel dayLabel;
	public GameObject daySelectorRoot;
	
	/// <summary>
	/// 1-based rank of the first row requested; it is sent as the start of the download range and
	/// moves in steps of HIGHSCORE_LIMIT.
	/// </summary>
	private int rankIndex = 1; 

	public GameObject dailyTab;
	public GameObject allTimeTab;	
	public GameObject friendsFilter;

	/// <summary>
	/// Page size: a download covers rankIndex to rankIndex + HIGHSCORE_LIMIT, and a page with at
	/// least this many rows gets a (NEXT) row.
	/// </summary>
	public static int HIGHSCORE_LIMIT = 25;

	public NGUI_ListPopulator list_Board;
	public UILabel leaderboardStatusLabel;

	public UILabel modeLabel;

	public UILabel leaderboardTitleLabel;

	public GameObject nextModeBtn;
	public GameObject prevModeBtn;

	/// <summary>
	/// Rows skipped by paging, kept in step with rankIndex; any value above zero adds a (BACK) row.
	/// </summary>
	[NonSerialized] public int list_skip_current = 0;	

	WorldInfo currentWorld;

	/// <summary>
	/// Position in the platform's daily board history, wrapped into 0..historyCount-1 by
	/// MoveDailyIndex.
	/// </summary>
	int dailyBoardGlobalIndex;
	/// <summary>
	/// Days relative to today: 0 is today and negative values step back, limited by the day arrows
	/// to -(historyCount-1)..0.
	/// </summary>
	public int dailyBoardDaysOffset = 0;
	
	/// <summary>
	/// Index into allMasterFilterTypes that picks which board is shown.
	/// </summary>
	int currentMasterFilterIndex = 0;
	List<LeaderboardMasterFilter> allMasterFilterTypes = new List<LeaderboardMasterFilter>();

	bool initialized = false;

	public override void OnEnable()
	{		
		// OnEnable runs on every activation, so without this guard += would stack the day handlers
		// and one click would move several days.
		if (!initialized)
		{
			initialized = true;
			
			UIEventListener.Get(nextDayButton).onClick += OnNextDay;
			UIEventListener.Get(prevDayButton).onClick += OnPrevDay;
		}
	}	

	

	public override void EnableScreen()
	{
		// The OnEnable override above never calls the base version, so the base setup runs here,
		// after a successful load.
		base.OnEnable();
		base.EnableScreen();
	}

	/// <summary>
	/// The GameObject is activated at once but screenRoot stays hidden until scores arrive; on
	/// cancel, missing server info or a failed download the GameObject is deactivated again.
	/// </summary>
	public IEnumerator TryInitWithWorld(WorldInfo world)
	{
		gameObject.SetActive(true);
		screenRoot.SetActive(false);

		// Set up cancel callback
		bool cancel = false;
		// The cancel delegate only sets a captured local, which the wait loop below polls.
		NGUIManager.Instance().Dialog("LOADING", "Please Wait...", DialogType.CANCEL, null, new GenericDialogMessage( delegate()
		{
			cancel = true;
		}));

		// Make sure we're signed in
		if (Platform.IsInitialized() && !Platform.IsSignedInAndConnected())
		{
			yield return StartCoroutine(Platform.SignIn());
		}
		
		// Update server info
		if (Game().serverInfo == null)
		{
			yield return StartCoroutine(Platform.GetServerInfo(Game().OnServerInfoReceived, Game().OnServerInfoFailed));
		}

		if (Game().serverInfo != null)
		{
			// Each opening starts at the first mode, the first page and today.
			currentMasterFilterIndex = 0;
			currentWorld = world;
			modeLabel.text = world.name;
			list_skip_current = 0;
			dailyBoardDaysOffset = 0;

			ResetLeaderboardParameters();

			// Generate list of leaderboard types
			bool platformHasFriends = Platform.HasFriendsList();
			// Order sets how Browse Left/Right step: with friends it is Daily W, Daily F, All Time
			// W, All Time F; without, only the two worldwide entries. All-time entries leave type
			// at its default.
			allMasterFilterTypes.Clear();
			allMasterFilterTypes.Add(new LeaderboardMasterFilter() { type = LeaderboardType.Daily, title = "Daily (Worldwide)"});
			if (platformHasFriends)
			{
				allMasterFilterTypes.Add(new LeaderboardMasterFilter() {filter = LeaderboardFilter.Friends, type = LeaderboardType.Daily, title = "Daily (Friends)"});
			}
			allMasterFilterTypes.Add(new LeaderboardMasterFilter() { title = "All Time (Worldwide)"});
			if (platformHasFriends)
			{
				allMasterFilterTypes.Add(new LeaderboardMasterFilter() {filter = LeaderboardFilter.Friends, title = "All Time (Friends)"});	
			}
			

			// The refresh reports back only through these closures; succeeded stays false unless
			// the success callback fires.
			bool succeeded = false;
			string failReason = string.Empty;
			RefreshParms parms = new RefreshParms()
			{
				success = delegate()
				{
					succeeded = true;
					Debug.Log("Great success!");
				},
				failed = delegate(string reason)
				{
					failReason = reason;
				}
			};

			StartCoroutine("RefreshLeaderboardSequence", parms);			
			// StartCoroutine runs the sequence up to its first yield immediately, so
			// refreshingLeaderboard is already true when this loop first tests it.
			while (refreshingLeaderboard)
			{
				if (cancel)
				{
					StopCoroutine("RefreshLeaderboardSequence");
					// Cleared by hand because the stopped coroutine never reaches its own reset.
					refreshingLeaderboard = false;					
					gameObject.SetActive(false);
					yield break;
				}
				
				yield return null;
			}
			
			if (succeeded)
			{
				Debug.Log("Refresh leaderboard succeeded.");
				NGUIManager.Instance().DialogClose();
				screenRoot.SetActive(true);
				EnableScreen();
				UpdateNavButtonStates();		
			}
			else
			{					
				gameObject.SetActive(false);
				NGUIManager.Instance().DialogClose();
				NGUIManager.Instance().Dialog("Error", "Sorry, there was an error accessing the leaderboard:\n\n" + failReason, DialogType.OK);					
			}
		}
		else
		{
			NGUIManager.Instance().Dialog("ERROR", "Couldn't connect to server.", DialogType.OK);
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Back to page one; both paging counters must move together.
	/// </summary>
	void ResetRankIndex()
	{
		rankIndex = 1;
		list_skip_current = 0;
	}
	
	public void OnNextDay(GameObject obj)
	{ 
		ResetRankIndex();
		MoveDailyIndex(1);
		RefreshLeaderboard(); 
		UpdateNavButtonStates();
	}
	public void OnPrevDay(GameObject obj)
	{ 
		ResetRankIndex(); 
		MoveDailyIndex(-1); 
		RefreshLeaderboard();
		UpdateNavButtonStates();
	}

	public void UpdateNavButtonStates()
	{
		// Check if we can go left or right
		int dailyHistoryCount = Platform.GetDailyLeaderboardHistoryCount();		
		// Example: with a history count of 3, offsets 0, -1 and -2 are reachable; at 0 the next
		// arrow hides and at -2 the previous arrow hides.
		if (CurrentLeaderboardType() == LeaderboardType.Daily && dailyHistoryCount > 1)
		{
			daySelectorRoot.SetActive(true);
						
			nextDayButton.SetActive(dailyBoardDaysOffset < 0);
			prevDayButton.SetActive(dailyBoardDaysOffset > -(dailyHistoryCount-1));
			
			// Update date index
			if (dailyBoardDaysOffset == 0)
			{
				dayLabel.text = "TODAY";
			}
			else
			{
				// This is an approximation! Substract 5 hours to make it almost-pacific
				DateTime date = DateTime.UtcNow.AddDays(dailyBoardDaysOffset).AddHours(-5); // Hack
				if (Game().serverInfo != null)
				{
					// The server's leaderboard date replaces the UTC estimate when server info is
					// present; the label shows month/day.
					date = Game().serverInfo.currentLeaderboardDate.AddDays(dailyBoardDaysOffset);	
				}
				
				dayLabel.text = date.Month + "/" + date.Day;
			}
		}
		else
		{
			daySelectorRoot.SetActive(false);
		}
	}

	public void ResetLeaderboardParameters()
	{
		if (Game() && Game().serverInfo != null)
		{
			dailyBoardDaysOffset = 0;
			// Today's board index from the server; dailyBoardDaysOffset is counted from here.
			dailyBoardGlobalIndex = Game().serverInfo.leaderboardIndex;
			Platform.SetLeaderboardDailyIndex(dailyBoardGlobalIndex);
			ResetRankIndex();
		}
		else
			Debug.LogWarning("Couldn't find server info needed for leaderboards!");
	}

	void ResetListPos(GameObject list)
	{
		// Expects the list's parent to carry a UIScrollView.
		list.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();
	}

	void ClearLeaderboard()
	{
		List<Hashtable> data = new List<Hashtable>();
		list_Board.SetListData(data);
		
		// IsSignedIn returns a nullable; null counts as not signed in.
		if (Platform.IsSignedIn().HasValue && Platform.IsSignedIn().Value)
		{
			SetStatusMessage("Retrieving Scores...");
		}
		else
		{
			SetStatusMessage("Not signed in..");
		}
	}
	
	/// <summary>
	/// Adds the paging rows, with (NEXT) appended and (BACK) put first, before handing the rows to
	/// the list. It then scrolls to the top and selects the first row, which is the (BACK) row when
	/// present.
	/// </summary>
	void UpdateLeaderboard(List<Hashtable> data)
	{
		// Uses the raw download count, before any paging rows are added.
		if (data.Count == 0)
			SetStatusMessage("No Scores Found");
		else
			SetStatusMessage(string.Empty);

		if (data.Count >= HIGHSCORE_LIMIT)
			AddNextButton(data, OnNextHighscores);
		if (list_skip_current > 0)
			AddBackButton(data, OnPrevHighscores);

		list_Board.SetListData(data);
		ResetListPos(list_Board.gameObject);

		if (data.Count > 0)
			NGUIManager.SetSelectedObject(list_Board.gameObject.transform.GetChild(0).gameObject);
	}

	void AddBackButton(List<Hashtable> data, UIEventListener.VoidDelegate callback)
	{
		// Row with an empty name and rank and (BACK) in the score column; clicking it runs
		// callback.
		Hashtable info = new Hashtable();
		info.Add("username", string.Empty);
		info.Add("score", "(BACK)");
		info.Add("ranklabel", string.Empty);
		info.Add("OnClick", callback);

		data.Insert(0, info);
	}

	void AddNextButton(List<Hashtable> data, UIEventListener.VoidDelegate callback)
	{
		Hashtable info = new Hashtable();
		info.Add("username", string.Empty);
		info.Add("score", "(NEXT)");
		info.Add("ranklabel", string.Empty);
		info.Add("OnClick", callback);

		data.Add(info);
	}

	/// <summary>
	/// Sets the avatar texture on every list row whose username label text equals userID.
	/// </summary>
	public void TryUpdatePlayerAvatar(string userID, Texture2D avatar)
	{
		if (!gameObject.activeInHierarchy)
		{
			Debug.LogWarning("TryUpdatePlayerAvatar called while Leaderboards screen was not active!");
			return;
		}
		
		Transform root = list_Board.transform;
		
		for (int i = 0; i < root.childCount; ++i)
		{
			Transform child = root.GetChild(i);
			UILabel label = child.FindChild("username").GetComponent<UILabel>();

			if (label != null && label.text == userID)
			{
				Transform avatarSprite = child.Find("Avatar BG/steamavatar");
				if (avatarSprite != null)
				{
					UITexture sprite = avatarSprite.GetComponent<UITexture>();
					sprite.mainTexture = avatar;
				}
			}
		}
	}

	void OnNextHighscores(GameObject obj)
	{
		// Example: with a limit of 25, rankIndex 1 becomes 26 and list_skip_current 0 becomes 25.
		rankIndex += HIGHSCORE_LIMIT;
		list_skip_current += HIGHSCORE_LIMIT;
		RefreshLeaderboard();
	}
	
	void OnPrevHighscores(GameObject obj)
	{
		// The clamp keeps rankIndex at least 1, so 26 and anything below it return to 1.
		rankIndex = Mathf.Clamp(rankIndex - HIGHSCORE_LIMIT, 1, int.MaxValue);
		list_skip_current -= Mathf.Max(0, HIGHSCORE_LIMIT);
		RefreshLeaderboard ();
	}

	/// <summary>
	/// Needs server info and a non-zero history count. Example: server index 0, offset -1, history
	/// 7 gives -1, which becomes 6, and 6 % 7 = 6.
	/// </summary>
	void MoveDailyIndex(int offset)
	{
		dailyBoardDaysOffset += offset;

		int dailyHistoryCount = Platform.GetDailyLeaderboardHistoryCount();
		dailyBoardGlobalIndex = Game().serverInfo.leaderboardIndex + dailyBoardDaysOffset;

		if (dailyBoardGlobalIndex < 0)
			dailyBoardGlobalIndex += dailyHistoryCount;
		dailyBoardGlobalIndex %= dailyHistoryCount;

		Platform.SetLeaderboardDailyIndex(dailyBoardGlobalIndex);
	}

	void RefreshLeaderboard()
	{
		// Stopping first means only the newest request updates the list when the player clicks
		// quickly; empty parms means no callbacks.
		StopCoroutine("RefreshLeaderboardSequence");
		RefreshParms parms = new RefreshParms();
		StartCoroutine("RefreshLeaderboardSequence", parms);
		return;
	}

	LeaderboardFilter CurrentFilterType()
	{
		return allMasterFilterTypes[currentMasterFilterIndex].filter;
	}

	LeaderboardType CurrentLeaderboardType()
	{
		currentMasterFilterIndex = Mathf.Clamp(currentMasterFilterIndex, 0, allMasterFilterTypes.Count);
		return allMasterFilterTypes[currentMasterFilterIndex].type;
	}

	string LeaderboardTitle()
	{
		return allMasterFilterTypes[currentMasterFilterIndex].title;
	}
	
	public class LeaderboardMasterFilter
	{
		public LeaderboardFilter filter;
		public LeaderboardType type;
		public string title = string.Empty;
	}

	bool refreshingLeaderboard = false;
	/// <summary>
	/// Shared by the first load and every later refresh. It signs in if needed, clears the list,
	/// updates the day and mode arrows and the title, then waits on the download. The download
	/// either fills the list or shows the failure reason, and fires any callbacks in parms.
	/// </summary>
	IEnumerator RefreshLeaderboardSequence(RefreshParms parms)
	{
		// Read by TryInitWithWorld's wait loop; lowered at the end or by that loop's cancel
		// branch.
		refreshingLeaderboard = true;
		OnGotScores success = parms.success;
		OnScoresFailed failed = parms.failed;
		
		// Force sign in
		if (!Platform.IsSignedInAndConnected())
		{
			yield return Platform.SignIn();
		}

		ClearLeaderboard();
		UpdateNavButtonStates();

		nextModeBtn.SetActive(currentMasterFilterIndex < allMasterFilterTypes.Count - 1);
		prevModeBtn.SetActive(currentMasterFilterIndex > 0);

		leaderboardTitleLabel.text = LeaderboardTitle();
		int range = rankIndex + HIGHSCORE_LIMIT;
		// The download runs on Game()'s coroutine runner, so stopping this sequence by name does
		// not stop a download already in progress. Its success callback also reactivates the
		// screen objects.
		yield return Game().StartCoroutine(Platform.DownloadScores(currentWorld, CurrentLeaderboardType(), rankIndex, rankIndex + HIGHSCORE_LIMIT, CurrentFilterType(), delegate(List<Hashtable> obj)
		{
			gameObject.SetActive(true);
            screenRoot.SetActive(true);
			UpdateLeaderboard(obj);
			if (success != null)
				success();
		},
		delegate(string failReason)
		{
			SetStatusMessage("Couldn't get scores:\n" + failReason);
			if (failed != null)
				failed(failReason);
		}));

		refreshingLeaderboard = false;		
	}

	public void SetStatusMessage(string message)
	{
		// null hides the label, while an empty string keeps it shown but blank.
		if (message == null)
			leaderboardStatusLabel.gameObject.SetActive(false);
		else
		{
			leaderboardStatusLabel.gameObject.SetActive(true);
			leaderboardStatusLabel.text = message;
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		
		// Stops pending downloads, then clears every row's avatar texture before forcing a garbage
		// collection.
		Platform.CancelScoreAndAvatarDownload();
		
		// Unload avatar textures
		foreach (Transform child in list_Board.transform)
		{
			UILabel label = child.FindChild("username").GetComponent<UILabel>();
			if (label != null)
			{
				Transform avatarSprite = child.Find("Avatar BG/steamavatar");
				if (avatarSprite != null)
				{
					UITexture sprite = avatarSprite.GetComponent<UITexture>();
					sprite.mainTexture = null;
				}
			}
		}

		Debug.Log("Doing GC");
		GC.Collect();
	}

	/// <summary>
	/// Treats the remaining milliseconds as DateTime ticks and formats them as HH:mm:ss; -1 means
	/// unknown and returns false, and negative values show 00:00:00. Example: 3,723,000 ms gives
	/// 01:02:03. Only the hour of the day is shown, so 25 hours reads 01:00:00.
	/// </summary>
	static public bool GetCountdownText(out string outVal)
    {
		outVal = String.Empty;
        
		if (GameState.Instance())
        {
			long timeLeft = GameState.Instance().GetWorldTimeLeftMS();
			
			if (timeLeft == -1)
				return false;
			
			long outTime = timeLeft * TimeSpan.TicksPerMillisecond;
			if (outTime < 0)
				outTime = 0;
			
			DateTime dt = new DateTime(outTime);
			outVal = String.Empty + dt.Hour.ToString("d2") + ":" + dt.Minute.ToString("d2") + ":" + dt.Second.ToString("d2");

			return true;
        }

        return false;
    }

	public void Update()
	{
		string leaderboardTimeText;
		// Runs every frame and shows <Unknown> when there is no GameState or no time.
		if (GetCountdownText(out leaderboardTimeText))
		{
			timeLeftLabel.text = leaderboardTimeText;
		}
		else
		{
			timeLeftLabel.text = "<Unknown>";
		}
	}

	// PROTOTYPE HACK!!!
	public override void BrowseLeft()
	{
		TryUpdateMode(-1);
	}

	public override void BrowseRight()
	{
		TryUpdateMode(1);
	}

	void TryUpdateMode(int delta)
	{
		// Clamped to the mode list, so browsing past either end does nothing; a real change
		// returns to page one, keeps the day offset and reloads.
		int newIndex = Mathf.Clamp(currentMasterFilterIndex + delta, 0, allMasterFilterTypes.Count-1);
		if (newIndex != currentMasterFilterIndex)
		{
			currentMasterFilterIndex = newIndex;
			ResetRankIndex();
			RefreshLeaderboard();
		}
	}
	
	void OnServerDateUpdated()
	{
		// Only while the screen is active: jumps back to today's daily board and page one, then
		// reloads.
		if (gameObject.activeInHierarchy)
		{
			dailyBoardDaysOffset = 0;
			ResetLeaderboardParameters();
			UpdateNavButtonStates();
			RefreshLeaderboard();
		}
	}

	public override GameObject GetDefaultSelectedButton()
	{		
		// First list row, which is the (BACK) row when present; null for an empty list.
		if (list_Board.gameObject.transform.childCount > 0)
			return list_Board.gameObject.transform.GetChild(0).gameObject;
		else
			return null;
	}

	public void OnLeaderboardScreenClosed()
	{
		gameObject.SetActive(false);
	}	
	
	/// <summary>
	/// Callbacks carried into RefreshLeaderboardSequence; either may be null.
	/// </summary>
	public delegate void OnGotScores();
	public delegate void OnScoresFailed(string reason);
	public class RefreshParms
	{
		public OnGotScores success;
		public OnScoresFailed failed;
	}
}
