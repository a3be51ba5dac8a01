/*
 * Implements the platform layer over PSN. Init calls Platform.Register with this object and starts
 * trophies, then runs SignIn as a coroutine. SignIn's outcome sets the three-state mSignedIn that
 * the status and connection checks read. Each world has two boards: an all-time board and one of
 * seven daily boards picked by the UTC day. Every score carries its day's date code, so a daily
 * board that comes round again is cleared before it shows or takes old scores. Saves go to
 * PlayerPrefs locally, and online to one title-storage slot as text lines, with the stored copy
 * merged in first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Sony.NP;

/// <summary>
/// The PSN platform layer: sign-in, ranking boards, trophies and the online save through the Sony.NP
/// plugin. PSN offers no workshop, user worlds, cloud files or stats service, so those members answer
/// that there are none.
/// </summary>
public class PSNPlatform : MonoBehaviour, IPlatform
{
	// Daily boards are kept for a week and used again in turn.
	const int DAILY_BOARD_COUNT = 7;
	// Title storage slot of the online save.
	const int SAVE_SLOT = 1;

	bool mInitialized = false;
	/// <summary>
	/// Stays null until the sign-in request finishes, then holds true only if it returned OK;
	/// GetStatusMessage tells the three states apart.
	/// </summary>
	bool? mSignedIn = null;
	/// <summary>
	/// The daily board the leaderboard screen reads. SubmitScore does not use it; it always
	/// computes today's index.
	/// </summary>
	int mDailyIndex = 0;
	// Bumped to stop the downloads under way.
	int mDownloadId = 0;

	// Stat names that SetStat turns into trophy checks, in PSNTrophyType order.
	static readonly string[] mTrophyStats = new string[]
	{
		PlayerStats.STATNAME_LEVEL,
		PlayerStatType.Score.ToString(),
		PlayerStatType.CloudsTouched.ToString(),
		PlayerStatType.RegionsCleared_Apocalypse.ToString(),
		PlayerStatType.UserPortalsUsed.ToString(),
		PlayerStatType.CoinsCollected_InAir.ToString(),
		PlayerStatType.Regions_NoCollisions.ToString(),
	};

	// Reached through SendMessage from GameState.InitPlatform.
	public void Init()
	{
		// mInitialized turns true once sign-in has started, not when it has finished, so
		// IsInitialized can be true while IsSignedIn is still null.
		Platform.Register(this);
		PSNTrophy.Init();
		Trophies.RequestTrophyInfo();
		mInitialized = true;
		StartCoroutine(SignIn());
	}

	public bool IsInitialized()
	{
		return mInitialized;
	}

	public bool? IsSignedIn()
	{
		return mSignedIn;
	}

	public bool IsSignedInAndConnected()
	{
		// Needs both the recorded result and the plugin still reporting a user, so a later
		// sign-out makes this false while mSignedIn stays true.
		return mSignedIn == true && User.IsSignedIn();
	}

	public IEnumerator SignIn()
	{
		Request<bool> request = User.SignIn();
		while (!request.isDone)
			yield return null;
		mSignedIn = request.error == ErrorCode.OK;
		Debug.Log("PSN sign-in: " + request.error);
	}

	public void Shutdown()
	{
		// Nothing is kept open with the service.
	}

	public bool SupportsWorkshop()
	{
		return false;
	}

	public bool TestedLocalImport()
	{
		return false;
	}

	// The launch screen's news list comes from the game's own news server, on every platform.
	public bool SupportsLatestNews()
	{
		return true;
	}

	public int GetDailyLeaderboardHistoryCount()
	{
		return DAILY_BOARD_COUNT;
	}

	public void SetLeaderboardDailyIndex(int index)
	{
		mDailyIndex = index;
	}

	static int DayIndex(DateTime date)
	{
		// Whole days since DateTime's start, modulo 7. For example, day number 738000 gives 738000
		// % 7 = 4; any time within the same day gives the same index, because the division
		// truncates.
		return (int)(date.Ticks / TimeSpan.TicksPerDay % DAILY_BOARD_COUNT);
	}

	static string DateCode(DateTime date)
	{
		// The invariant culture keeps the eight year-month-day digits the same whatever the device
		// locale, so codes compare equal across devices.
		return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
	}

	static string Reason(ErrorCode result)
	{
		return result == ErrorCode.NotSignedIn ? "Not signed in to PSN." : "PSN error: " + result;
	}

	WorldInfoDetails_PSN Details(WorldInfo info, int dailyIndex)
	{
		WorldInfoDetails_PSN details = new WorldInfoDetails_PSN();
		// A world file "canyon" with daily index 3 gives "canyon_alltime" and "canyon_daily3".
		details.allTimeLeaderboard = info.localFile.name + GetAllTimeSuffix();
		details.dailyLeaderboardIndex = dailyIndex;
		details.dailyLeaderboard = info.localFile.name + GetDailySuffix() + dailyIndex;
		return details;
	}

	// Each score carries the date code of its day. A daily board comes round again after
	// DAILY_BOARD_COUNT days, so scores from an earlier day on it are stale: the board is cleared.
	static string DailyDateCode(int index)
	{
		DateTime today = DateTime.UtcNow.Date;
		// Finds the latest day, today included, that used board index. If today's index is 4,
		// index 2 gives (4-2+7)%7 = 2 days back, and index 5 gives (4-5+7)%7 = 6 days back.
		return DateCode(today.AddDays(-((DayIndex(today) - index + DAILY_BOARD_COUNT) % DAILY_BOARD_COUNT)));
	}

	static bool ClearIfStale(string board, Ranking.Rank[] ranks, string dateCode)
	{
		// Only the top rank's comment is checked; an empty board or a matching code leaves the
		// board alone. A true result tells the caller to drop the ranks it just read.
		if (ranks.Length == 0 || ranks[0].comment == dateCode)
			return false;
		Ranking.ClearBoard(board);
		return true;
	}

	// Ranks startIndex (1-based) up to, not including, endIndex.
	public IEnumerator DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, Action<List<Hashtable>> OnComplete, Action<string> OnFail)
	{
		// Any later DownloadScores or CancelScoreAndAvatarDownload bumps mDownloadId, so this
		// request's results are then dropped without calling either callback.
		int downloadId = ++mDownloadId;
		WorldInfoDetails_PSN details = Details(info, mDailyIndex);
		string board = type == LeaderboardType.Daily ? details.dailyLeaderboard : details.allTimeLeaderboard;
		// The world filter asks the service for just the wanted window, so its rows start at list
		// index 0. The friends request returns every friend, so the window is cut here. For
		// example, startIndex 11 and endIndex 21 ask the world board for 10 ranks from 11, or take
		// friends 10 to 19.
		int first = filter == LeaderboardFilter.World ? 0 : startIndex - 1;
		Request<Ranking.Rank[]> request = filter == LeaderboardFilter.World ? Ranking.GetRankRange(board, startIndex, endIndex - startIndex) : Ranking.GetFriendsRanks(board);
		while (!request.isDone)
			yield return null;
		if (downloadId != mDownloadId)
			yield break;
		if (request.error != ErrorCode.OK)
		{
			OnFail(Reason(request.error));
			yield break;
		}

		List<Ranking.Rank> list = new List<Ranking.Rank>(request.result);
		// Staleness is judged against the date code of the day the screen shows, not today's, so
		// an old week's scores on that board are cleared and none are shown.
		if (type == LeaderboardType.Daily && ClearIfStale(board, request.result, DailyDateCode(mDailyIndex)))
			list.Clear();
		List<Hashtable> rows = new List<Hashtable>();
		// Stops at the end of the list or after endIndex - startIndex rows, whichever comes first.
		for (int i = first; i < list.Count && i < first + endIndex - startIndex; i++)
		{
			Hashtable row = new Hashtable();
			row["username"] = list[i].onlineId;
			row["score"] = list[i].score.ToString();
			// Friends are ranked among themselves.
			row["ranklabel"] = (filter == LeaderboardFilter.Friends ? i + 1 : list[i].rank).ToString();
			rows.Add(row);
		}
		OnComplete(rows);
	}

	public void CancelScoreAndAvatarDownload()
	{
		mDownloadId++;
	}

	public bool VisitUGCItemHomepage(WorldInfo info)
	{
		return false;
	}

	// Goes on today's daily board, whichever day the leaderboard screen shows, and on the all-time board.
	public IEnumerator SubmitScore(WorldInfo forWorld, long score, Action OnCompleteSubmit, Action<int> OnCalculatedRank, Action<string> OnFail)
	{
		// Looks at the top entry of today's board first, so a board still holding last week's
		// scores is cleared before the new score goes in.
		int todayIndex = DayIndex(DateTime.UtcNow.Date);
		string dateCode = DailyDateCode(todayIndex);
		WorldInfoDetails_PSN details = Details(forWorld, todayIndex);
		Request<Ranking.Rank[]> top = Ranking.GetRankRange(details.dailyLeaderboard, 1, 1);
		while (!top.isDone)
			yield return null;
		// If that lookup fails, the score is still registered; only the stale check is skipped.
		if (top.error == ErrorCode.OK)
			ClearIfStale(details.dailyLeaderboard, top.result, dateCode);
		Request<int> daily = Ranking.RegisterScore(details.dailyLeaderboard, score, dateCode);
		// All-time scores also carry the date code, but only daily boards are ever checked against
		// it.
		Request<int> allTime = Ranking.RegisterScore(details.allTimeLeaderboard, score, dateCode);
		// Both were asked together, so both answer together.
		while (!allTime.isDone)
			yield return null;
		// When both requests fail, the daily board's error is the one reported.
		ErrorCode result = daily.error != ErrorCode.OK ? daily.error : allTime.error;
		if (result != ErrorCode.OK)
		{
			OnFail(Reason(result));
			yield break;
		}
		OnCompleteSubmit();
		// OnCompleteSubmit runs one frame before OnCalculatedRank, which receives the daily
		// request's result.
		yield return null;
		OnCalculatedRank(daily.result);
	}

	public string GetDailySuffix()
	{
		return "_daily";
	}

	public string GetAllTimeSuffix()
	{
		return "_alltime";
	}

	public bool HasFriendsList()
	{
		return true;
	}

	// The day changes at UTC midnight.
	public IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed)
	{
		DateTime now = DateTime.UtcNow;
		CurrentServerInfo info = new CurrentServerInfo();
		info.currentLeaderboardDate = now.Date;
		// The code is the date's eight digits read as a number, matching the strings stored with
		// scores.
		info.dateCode = long.Parse(DateCode(now));
		// Milliseconds until the next UTC midnight; at 18:00 UTC that is 6 h = 21,600,000.
		info.dateTimeLeft = (long)(now.Date.AddDays(1) - now).TotalMilliseconds;
		// The same DayIndex as SubmitScore, so the screen and submissions agree on today's board.
		info.leaderboardIndex = DayIndex(now.Date);
		infoFetched(info);
		yield break;
	}

	public bool GetStat(string statName, out int stat)
	{
		stat = 0;
		return false;
	}

	public bool SetStat(string statName, int stat, bool unlockAchievements)
	{
		// The position in mTrophyStats is cast to PSNTrophyType, so the array order must follow
		// the enum. A stat that is not listed returns false.
		int type = Array.IndexOf(mTrophyStats, statName);
		if (type < 0)
			return false;
		if (unlockAchievements)
			PSNTrophy.TryUnlockTrophies((PSNTrophyType)type, stat);
		// A listed stat returns true even when unlockAchievements is false and nothing is sent.
		return true;
	}

	public void StatsPostLoad(PlayerCurrentStats stats)
	{
	}

	public bool StoreStats()
	{
		return false;
	}

	// PlayerPrefs keep no longs, so a Long key is written as text (SaveGame reads it back that way).
	public IEnumerator DoSaveLocal(Dictionary<string,object> data, Action onComplete)
	{
		// Only keys named in ReadOnlySaveKeys are written. Other entries in data are ignored, and
		// listed keys missing from data keep their earlier prefs.
		foreach (SaveKeySignature sig in SaveGame.ReadOnlySaveKeys)
		{
			object val;
			if (!data.TryGetValue(sig.key, out val))
				continue;
			switch (sig.type)
			{
			case SaveKeyType.Int:
				// Convert accepts any boxed number, not just an int.
				PlayerPrefs.SetInt(sig.key, Convert.ToInt32(val));
				break;
			case SaveKeyType.Long:
				PlayerPrefs.SetString(sig.key, val.ToString());
				break;
			case SaveKeyType.String:
				PlayerPrefs.SetString(sig.key, (string)val);
				break;
			case SaveKeyType.Float:
				PlayerPrefs.SetFloat(sig.key, Convert.ToSingle(val));
				break;
			}
		}
		// Flushed to disk before onComplete is called.
		PlayerPrefs.Save();
		onComplete();
		yield break;
	}

	// Unless the local version is forced, the copy stored online is merged in first, so progress
	// saved from elsewhere is kept.
	public IEnumerator DoSaveOnline(Dictionary<string,object> data, bool forceLocalVersion, Action onComplete, Action<string> onFailed)
	{
		Request<byte[]> stored = TitleStorage.Load(SAVE_SLOT);
		while (!stored.isDone)
			yield return null;
		// NotFound means no online save exists yet, which is not a failure: the local data is then
		// written as it is.
		if (stored.error != ErrorCode.OK && stored.error != ErrorCode.NotFound)
		{
			onFailed(Reason(stored.error));
			yield break;
		}
		// With forceLocalVersion set, the stored copy is overwritten without merging.
		if (stored.error == ErrorCode.OK && !forceLocalVersion)
			data = SaveGame.MergeSaveDataDictionary(data, SaveGame.KeyListToDictionary(ParseSave(stored.result)));
		Request<bool> saved = TitleStorage.Save(SAVE_SLOT, SerializeSave(data));
		while (!saved.isDone)
			yield return null;
		if (saved.error == ErrorCode.OK)
			onComplete();
		else
			onFailed(Reason(saved.error));
	}

	public IEnumerator DoLoadLocal(Action<SaveGame.SaveKeyValue[]> onComplete)
	{
		// LoadKeysFromPlayerPrefs adds to the live save data, which has to be empty for it.
		SaveGame.LocalSaveData().Clear();
		SaveGame.LoadKeysFromPlayerPrefs();
		onComplete(SaveGame.DictionaryToKeyList(SaveGame.LocalSaveData()));
		yield break;
	}

	public IEnumerator DoLoadOnline(Action<SaveGame.SaveKeyValue[]> onComplete, Action<string> onFailed)
	{
		Request<byte[]> stored = TitleStorage.Load(SAVE_SLOT);
		while (!stored.isDone)
			yield return null;
		if (stored.error == ErrorCode.OK)
			onComplete(ParseSave(stored.result));
		else
			onFailed(stored.error == ErrorCode.NotFound ? "No online save stored." : Reason(stored.error));
	}

	// One "key=type:value" line per value; the type keeps ints, longs and floats apart.
	static byte[] SerializeSave(Dictionary<string,object> data)
	{
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string,object> pair in data)
		{
			object val = pair.Value;
			// A value that is not an int, long or float is tagged string and is read back as a
			// string.
			string type = val is int ? "int" : val is long ? "long" : val is float ? "float" : "string";
			// For example, int 25 under "coins" gives "coins=int:25", and the float 0.5 stays
			// "0.5" in any locale. Keys must hold no '=' and values no newline for ParseSave to
			// split them back.
			text.Append(pair.Key + "=" + type + ":" + Convert.ToString(val, CultureInfo.InvariantCulture) + "\n");
		}
		return Encoding.UTF8.GetBytes(text.ToString());
	}

	static SaveGame.SaveKeyValue[] ParseSave(byte[] bytes)
	{
		List<SaveGame.SaveKeyValue> keys = new List<SaveGame.SaveKeyValue>();
		// RemoveEmptyEntries drops the empty piece after the final newline.
		foreach (string line in Encoding.UTF8.GetString(bytes).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int equals = line.IndexOf('=');
			// The colon is searched from the '=' onward, so the first colon after the key ends the
			// type tag, and a value may itself hold colons.
			int colon = line.IndexOf(':', equals);
			string type = line.Substring(equals + 1, colon - equals - 1);
			string text = line.Substring(colon + 1);
			object val = text;
			if (type == "int")
				val = int.Parse(text, CultureInfo.InvariantCulture);
			else if (type == "long")
				val = long.Parse(text, CultureInfo.InvariantCulture);
			else if (type == "float")
				val = float.Parse(text, CultureInfo.InvariantCulture);
			keys.Add(new SaveGame.SaveKeyValue() { Key = line.Substring(0, equals), Value = val });
		}
		return keys.ToArray();
	}

	public bool CloudFileExists(string fileName)
	{
		return false;
	}

	public bool DownloadFromCloud(string fileName, out object data)
	{
		data = null;
		return false;
	}

	public bool SupportsSaveToCloud()
	{
		return false;
	}

	public bool SaveToCloud(string fileName, object data)
	{
		return false;
	}

	public bool SaveBytesToCloud(string fileName, byte[] bytes)
	{
		return false;
	}

	public int GetLocalFilesNotOnCloudCount()
	{
		return 0;
	}

	public void SaveLocalFilesNotOnCloud()
	{
	}

	public IEnumerator PublishCloudFile(string fileName, params object[] details)
	{
		yield break;
	}

	public bool DeleteCloudFile(string fileName)
	{
		return false;
	}

	public string GetCloudDirectory()
	{
		return null;
	}

	public IEnumerator SubmitUserVote(bool vote)
	{
		yield break;
	}

	public string[] GetTags()
	{
		return new string[0];
	}

	public List<WorldInfo> GetLocalUserUGCLevelInfo()
	{
		return new List<WorldInfo>();
	}

	public IEnumerator GetAllUGCWorldInfos(Action<List<WorldInfo>> OnComplete)
	{
		OnComplete(new List<WorldInfo>());
		yield break;
	}

	public IEnumerator UnsubscribeFromLevel(WorldInfo info, Action onComplete, Action onFail)
	{
		// The fail callbacks here are called at once, so a caller waiting on one still hears back.
		onFail();
		yield break;
	}

	public IEnumerator DownloadAndPlayUGCLevel(WorldInfo info, Action onSuccess, Action onFail)
	{
		onFail();
		yield break;
	}

	public IEnumerator DuplicateUGCLevel(WorldInfo world, string targetFileName, Action OnComplete, Action OnFail)
	{
		OnFail();
		yield break;
	}

	public IEnumerator PrecacheWorldInfoDetails(WorldInfo info, Action<WorldInfo> onComplete = null)
	{
		// The info comes back unchanged; the callback is optional.
		if (onComplete != null)
			onComplete(info);
		yield break;
	}

	public void UnloadWorldInfoDetails(WorldInfo info)
	{
	}

	public Texture2D GetPreviewImageForWorld(WorldInfo info)
	{
		return null;
	}

	public IEnumerator DownloadPortalLevel()
	{
		yield break;
	}

	public WorldInfo GetPortalLevelInfo()
	{
		return null;
	}

	public string GetButtonUICodeForController(string controllerName, string actionName, string buttonBinding)
	{
		// The binding passes through unchanged.
		return buttonBinding;
	}

	public string GetStatusMessage()
	{
		// A sign-in still under way is reported before the connection check is made.
		if (!mSignedIn.HasValue)
			return "Signing in to PSN";
		if (IsSignedInAndConnected())
			return "Signed in as " + User.GetCurrentUserName();
		return "Not signed in to PSN";
	}
}
