/*
 * Routes the game's platform services (sign-in, local and online save loading and saving,
 * leaderboard downloads and score submission, stats, server info and status text) to one IPlatform
 * held in a static field. Register stores that object, and each other member forwards its
 * arguments and returns the platform's result or enumerator unchanged. The IEnumerator methods do
 * none of the work themselves; they hand back the platform's enumerator for the caller to run.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static front for the platform layer: each call goes to the IPlatform registered with Register.
/// Before a platform registers, IsInitialized is false.
/// </summary>
public static class Platform
{
	/// <summary>
	/// Null until Register runs. Only IsInitialized checks for that; every other member calls
	/// through it directly, so Register has to come first.
	/// </summary>
	private static IPlatform mPlatform;

	/// <summary>
	/// A later call replaces the stored platform; the earlier one is not shut down here.
	/// </summary>
	public static void Register(IPlatform platform)
	{
		mPlatform = platform;
	}

	public static bool IsInitialized()
	{
		// Needs both a registered platform and one that reports itself ready.
		// PlayerStats.SaveToDisk checks this before reporting any stats.
		return mPlatform != null && mPlatform.IsInitialized();
	}

	public static bool? IsSignedIn()
	{
		// The nullable result is passed through exactly as the platform returns it.
		return mPlatform.IsSignedIn();
	}

	public static void CancelScoreAndAvatarDownload()
	{
		mPlatform.CancelScoreAndAvatarDownload();
	}

	public static IEnumerator DoLoadLocal(Action<SaveGame.SaveKeyValue[]> onComplete)
	{
		return mPlatform.DoLoadLocal(onComplete);
	}

	public static IEnumerator DoLoadOnline(Action<SaveGame.SaveKeyValue[]> onComplete, Action<string> onFailed)
	{
		return mPlatform.DoLoadOnline(onComplete, onFailed);
	}

	public static IEnumerator DoSaveLocal(Dictionary<string, object> data, Action onComplete)
	{
		return mPlatform.DoSaveLocal(data, onComplete);
	}

	public static IEnumerator DoSaveOnline(Dictionary<string, object> data, bool forceLocalVersion, Action onComplete, Action<string> onFailed)
	{
		return mPlatform.DoSaveOnline(data, forceLocalVersion, onComplete, onFailed);
	}

	public static IEnumerator DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, Action<List<Hashtable>> OnComplete, Action<string> OnFail)
	{
		return mPlatform.DownloadScores(info, type, startIndex, endIndex, filter, OnComplete, OnFail);
	}

	public static int GetDailyLeaderboardHistoryCount()
	{
		return mPlatform.GetDailyLeaderboardHistoryCount();
	}

	public static WorldInfo GetPortalLevelInfo()
	{
		return mPlatform.GetPortalLevelInfo();
	}

	public static IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed)
	{
		return mPlatform.GetServerInfo(infoFetched, failed);
	}

	public static string GetStatusMessage()
	{
		return mPlatform.GetStatusMessage();
	}

	public static bool HasFriendsList()
	{
		return mPlatform.HasFriendsList();
	}

	public static bool IsSignedInAndConnected()
	{
		return mPlatform.IsSignedInAndConnected();
	}

	public static void SetLeaderboardDailyIndex(int index)
	{
		mPlatform.SetLeaderboardDailyIndex(index);
	}

	public static bool SetStat(string statName, int stat, bool unlockAchievements)
	{
		// PlayerStats.SaveToDisk calls this with unlockAchievements set to true, once for each
		// stat and once for the level.
		return mPlatform.SetStat(statName, stat, unlockAchievements);
	}

	public static void Shutdown()
	{
		mPlatform.Shutdown();
	}

	public static IEnumerator SignIn()
	{
		return mPlatform.SignIn();
	}

	public static IEnumerator SubmitScore(WorldInfo forWorld, long score, Action OnCompleteSubmit, Action<int> OnCalculatedRank, Action<string> OnFail)
	{
		return mPlatform.SubmitScore(forWorld, score, OnCompleteSubmit, OnCalculatedRank, OnFail);
	}

	public static bool SupportsLatestNews()
	{
		return mPlatform.SupportsLatestNews();
	}
}
