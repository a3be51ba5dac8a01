/*
 * Declares what a platform back end must provide: startup and shutdown, sign-in, leaderboards,
 * stats, local and online saves, cloud files, user-made worlds, server info, news support and
 * controller button codes. Slow operations return IEnumerator, so a caller can step them as Unity
 * coroutines, and they hand back results through Action or delegate callbacks instead of return
 * values. Synchronous members, such as the stat and cloud file calls, report success with a bool
 * instead. LeaderboardType and LeaderboardFilter are parameters of DownloadScores.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public enum LeaderboardType
{
    AllTime,
    Daily,
}

public enum LeaderboardFilter
{
    World,
    Friends,
    Me,
}

public interface IPlatform
{
    void      Init();
    bool      IsInitialized();

    /// <summary>
    /// The nullable result gives a third answer besides yes and no, so callers must handle null as
    /// well as true and false.
    /// </summary>
    bool?     IsSignedIn();
    bool      IsSignedInAndConnected();
    IEnumerator SignIn();

    void      Shutdown();

    bool      SupportsWorkshop();
    bool      TestedLocalImport();
    bool      SupportsLatestNews();

    int       GetDailyLeaderboardHistoryCount();
    void      SetLeaderboardDailyIndex(int index);

    /// <summary>
    /// The range of rows is given by startIndex and endIndex. Rows arrive through OnComplete as a
    /// list of Hashtable, and errors arrive through OnFail as a string.
    /// </summary>
    IEnumerator DownloadScores(WorldInfo info, LeaderboardType type, int startIndex, int endIndex, LeaderboardFilter filter, Action<List<Hashtable>> OnComplete, Action<string> OnFail);
    void        CancelScoreAndAvatarDownload();

    bool      VisitUGCItemHomepage(WorldInfo info);

    IEnumerator SubmitScore(WorldInfo forWorld, long score, Action OnCompleteSubmit, Action<int> OnCalculatedRank, Action<string> OnFail);


    string    GetDailySuffix();
    string    GetAllTimeSuffix();

    bool      HasFriendsList();

    IEnumerator GetServerInfo(OnServerInfoFetched infoFetched, OnServerInfoFailedDelegate failed);

    // Stats
    //---------------------------------------
    bool      GetStat(string statName, out int stat);
    bool      SetStat(string statName, int stat, bool unlockAchievements);
    void      StatsPostLoad(PlayerCurrentStats stats);
    bool      StoreStats();

    IEnumerator DoSaveLocal(Dictionary<string,object> data, Action onComplete);
    IEnumerator DoSaveOnline(Dictionary<string,object> data, bool forceLocalVersion, Action onComplete, Action<string> onFailed);

    IEnumerator DoLoadLocal(Action<SaveGame.SaveKeyValue[]> onComplete);
    IEnumerator DoLoadOnline(Action<SaveGame.SaveKeyValue[]> onComplete, Action<string> onFailed);

    bool      CloudFileExists(string fileName);

    bool      DownloadFromCloud(string fileName, out object data);

    bool      SupportsSaveToCloud();

    bool      SaveToCloud(string fileName, object data);
    bool      SaveBytesToCloud(string fileName, byte[] bytes);
    int       GetLocalFilesNotOnCloudCount();
    void      SaveLocalFilesNotOnCloud();
    
    /// <summary>
    /// The params array lets callers pass any number of details, including none, in which case
    /// details is an empty array.
    /// </summary>
    IEnumerator PublishCloudFile(string fileName, params object[] details);
    bool      DeleteCloudFile(string fileName);
    string    GetCloudDirectory();

    IEnumerator SubmitUserVote(bool vote);

    string[]  GetTags();


    List<WorldInfo> GetLocalUserUGCLevelInfo();
    IEnumerator GetAllUGCWorldInfos(Action<List<WorldInfo>> OnComplete);
    IEnumerator UnsubscribeFromLevel(WorldInfo info, Action onComplete, Action onFail);
	
	IEnumerator DownloadAndPlayUGCLevel(WorldInfo info, Action onSuccess, Action onFail);
	IEnumerator DuplicateUGCLevel(WorldInfo world, string targetFileName, Action OnComplete, Action OnFail);
	
    /// <summary>
    /// onComplete defaults to null, so an implementation must expect callers that pass no callback.
    /// </summary>
    IEnumerator PrecacheWorldInfoDetails(WorldInfo info, Action<WorldInfo> onComplete = null);
    void        UnloadWorldInfoDetails(WorldInfo info);
    Texture2D   GetPreviewImageForWorld(WorldInfo info);
    IEnumerator DownloadPortalLevel();
    WorldInfo   GetPortalLevelInfo();

    string      GetButtonUICodeForController(string controllerName, string actionName, string buttonBinding);

    string      GetStatusMessage();
}
