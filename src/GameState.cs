using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

#if UNITY_PS3
using SonyDataTypes;
#elif UNITY_PS4
using PS4SavedGames;
using PS4CommonDialog;
#elif UNITY_PSVITA
using PSVitaCommonDialog;
using PSVitaSystemSettings;
using PSVitaSavedGames;
#elif UNITY_PSP2
using PSVitaCommonDialog;
using PSVitaSystemSettings;
using PSVitaSavedGames;
#elif UNITY_WIIU
using WUXDataTypes;
#endif


public class GameState : MonoBehaviour {
    private const string emailDontAskKey = "email_dontask";

    public int FixedSeed = -1;
    private long todaysWorldTimeLeftMS = -1; 

	public static int LAYER_BUILDINGS = 10;
	public static int LAYER_GROUND = 12;
	public static int LAYER_CLOUDS = 14;
	public static int LAYER_GUISHIP = 17;
	public static int LAYER_NO_COLLISION = 18;

	public Transform mPlayerStartPoint;
	[System.NonSerialized]public Player mPlayer;
	[System.NonSerialized] public CurrentRoundStats roundStats;
	
	public GameObject	 GoogleAnalyticsObjPrefab;
	private GameObject GoogleAnalyticsObj;	
	public PlayerStats mStatsLogic;
	[System.NonSerialized] public PlayerCurrentStats mStats;
	
	public float mMaxSunAngle;
	public float mMinSunAngle;

	private bool bPlayingApocalypseMode = false;
	
	public AudioClip mAudio_GameOver;
	public CurrentGameState mCurrentState;

	public WorldSpawnManager mSpawnManagerPrefab;
	public GameObject groundPrefab;
	public SunPivot SunPivotPrefab;
	private SunPivot mSunPivot;
	public SunPivot sunPivot { get { return mSunPivot; } set { mSunPivot = value; } }
	public GameObject mHorizonObject;
	public GameObject mGroundObject;
    
	public GameObject spawnErrorPrefab;
	public Player mPlayerPrefab;
	private GameObject NGUICam;
	public GameObject objectPreviewPrefab;

	public WorldEditor editorPrefab;
	public WorldEditor editor;
	public bool bAskedForEmailThisSession = false;
	private int mRoundsPlayedThisSession = 0;
	private int RoundsPlayedThisSession { get { return mRoundsPlayedThisSession; } set { mRoundsPlayedThisSession = value; } }

	private WorldSpawnManager mSpawnManager;
	public WorldSpawnManager spawnManager { get { return mSpawnManager; } set { mSpawnManager = value; } }

	public MusicGenerator mMusicGeneratorPrefab;
	public MusicGenerator mMusicGenerator;



	public float timeLeftFetchedTime = 0;


	[System.NonSerialized]
	public Transform persistentObjectRoot;		//points to where important objects are stored that shouldn't be deleted when a world is unloaded. firstscene.objroot
	public Transform spawnTemplateObjRoot;
	
	public GameObject ParseInitializer;
	[System.NonSerialized] public WorldDefinition worldDef;
	public RaceTheSunHUD mHudTemplate;
	private NGUIManager guiManager;
	public bool bNewVersionAvailable = false;
	public bool bFinishedVersionCheck = false;
	
	public static string VersionString 		= "1.01";

	private static long DateCode = -1;
	
	

	public GameEventAssetLibrary mAssetLibrary;

	private Vector3 mCameraStartPos;
	private Quaternion mCameraStartRot;
	public Transform cameraStartTransform;//where to put the player in relation to the camera

	private float shadowDistanceDefault;
	private float ShadowDistanceDefault { get { return shadowDistanceDefault; } }

	
	[System.NonSerialized]
	private Dictionary<string, System.Object> gameVars = new Dictionary<string, System.Object>();
	 
	public static string BUILTIN_WORLD_DIR = "./Assets/Resources/Worlds/";
	public static string USER_DEFAULT_WORLD_DIR = string.Empty;
	public static string CACHED_WORLD_DIR;
	public static string USER_WORLD_DIR;
	public static string STEAM_CLOUD_DIR = "STEAMCLOUD";
	

	public GameObject primaryCamera;
	
  	public List<LocalWorldData> mAllGameTypes;
	public List<WorldInfo> mLocalPortalWorlds;
	

    private GameEnvironmentOverride gameOverrideParms;
    public GameEnvironmentOverride overrideParms { get { return gameOverrideParms; } set { gameOverrideParms = value; } }
	
	[System.NonSerialized]
	public GameObject introBuilding;
	public TextMesh introTitleText;

	public GameObject OculusObjPrefab;
	[System.NonSerialized] public GameObject OculusRootObj;
	[System.NonSerialized] public GameObject OculusLeftCam;



	[System.NonSerialized] public WorldInfo currentMasterWorldInfo;
	
	[System.NonSerialized] public SpawnObjectScriptBase scriptComponent;
	
	[System.NonSerialized]
	private ModWorldData portalWorldData;
	[System.NonSerialized]
	private SavedWorldState  portalSaveWorldState;
	[System.NonSerialized] public CurrentServerInfo serverInfo;

	[System.NonSerialized] public bool inPortalWorld = false;
	[System.NonSerialized] public bool returningFromPortalWorld = false;
	
	[System.NonSerialized] public bool participatedInRelayThisSession = false;
	
	[System.NonSerialized] public bool sessionPlayOffline = false;


    public GameOptions mOptions = new GameOptions();
    
    private bool bPaused = false;



    public static bool loadSequenceDone = false;

	
	private static GameState m_Singleton = null;
	
	void Start() 
    {
        UnityEngine.PSVita.PSVitaVideoPlayer.TransferMemToHeap();
	    Application.targetFrameRate = 60;
		#if !UNITY_PS3 && !UNITY_PSP2 && !UNITY_WIIU
		if( !Screen.fullScreen &&  Application.platform == RuntimePlatform.WindowsPlayer)	//no resolution switching in standalone builds. use window size
		{
			Screen.SetResolution(Screen.width, Screen.height, false);
		}
		#endif
		
		persistentObjectRoot = transform.parent;

		StartCoroutine( DoLoadSequence() );

	}
	
	public void InitBrassMonkey()
	{
#if UNITY_IPHONE	
		string documentsPath = null;
		documentsPath = GetiPhoneDocumentsPath();
		
		if(documentsPath != null)
		{
			UnityEngine.iOS.Device.SetNoBackupFlag(documentsPath);
		}
		
		documentsPath = documentsPath + "/icloud/";
		if(!Directory.Exists(documentsPath))
		{		
			Directory.CreateDirectory(documentsPath);
		}
#endif
	}
	
	
	public static string GetiPhoneDocumentsPath()
	{
		string path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);

		path = path.Substring(0, path.LastIndexOf('/'));
		return path + "/Documents"; 
	}
	
    public void InitializeGameModeList()
    {
        mAllGameTypes = new List<LocalWorldData>(7);
		bool jenkinsBuild = Debug.isDebugBuild;
        mAllGameTypes.Add(new LocalWorldData("Race The Sun", "Steer your solar craft towards the sunset. Avoid shadows and darkness, and maximize points!", "Basic", BUILTIN_WORLD_DIR, true, true, true, ItemID.Undefined));
		mAllGameTypes.Add(new LocalWorldData("Apocalypse", "A mode that will truly test your skill!", "Apocalypse", BUILTIN_WORLD_DIR, true, true, true, ItemID.Feature_ApocalypseMode));
		mAllGameTypes.Add(new LocalWorldData("Labyrinth", "Navigate a complex world of tunnels, obstacles, and puzzles, in this slow but intense mode.", "Labyrinth", BUILTIN_WORLD_DIR, true, true, true, ItemID.Feature_LabyrinthMode));
		mAllGameTypes.Add(new LocalWorldData("Shared Events", string.Empty, "SharedEvents", BUILTIN_WORLD_DIR, false, true, true, ItemID.Undefined,false));
		mAllGameTypes.Add(new LocalWorldData("The Void", "The default portal world.", "Void", BUILTIN_WORLD_DIR, jenkinsBuild,Application.isEditor, false,  ItemID.Undefined,true));
		mAllGameTypes.Add(new LocalWorldData("Credits", "Playable Race The Sun credits", "Credits", BUILTIN_WORLD_DIR, true, true, false, ItemID.Undefined));
		
        mLocalPortalWorlds = new List<WorldInfo>(3);
		mLocalPortalWorlds.Add(new LocalWorldData("The Void", string.Empty, "Void", BUILTIN_WORLD_DIR, false, false, false,  ItemID.Undefined));	//this is the only builtin portal world
    }

	public void SetAnalyticsEnabled(bool enabled)
	{
		if( enabled && !Analytics.isEnabled )
		{
			GoogleAnalyticsObj = (GameObject)Instantiate(GoogleAnalyticsObjPrefab);
			GoogleAnalyticsObj.transform.parent = persistentObjectRoot;
			Debug.Log("Anonymous statistics enabled.");
		}
		
		if( !enabled && Analytics.isEnabled )
		{
			Destroy(GoogleAnalyticsObj);
			Debug.Log("Anonymous statistics disabled.");
		}

		Analytics.isEnabled = enabled;
	}
	
	// Opposite of SettingsSaved.
	public void SettingsLoaded()
	{
	}
	
	// Called from SaveGame when settings have been saved.
	public void SettingsSaved()
	{
		SetAnalyticsEnabled( (SaveGame.GetInt(SaveKeys.SendStats,0) == 1) );
	}

    public void Update()
    {
        bool DEBUG_KEYS_ENABLED = false;

        if( Debug.isDebugBuild || DEBUG_KEYS_ENABLED )
        {
			if(!UICamera.inputHasFocus)
			{
	            if( Input.GetKeyDown( KeyCode.R ) )
	            { 
	                SaveGame.ResetAll();
	            }
			}

			if( mPlayer && mCurrentState == CurrentGameState.GS_Playing && Input.GetKeyDown( KeyCode.P ) )
			{
					mPlayer.NotifyEnteringPortal();
					EnterPortalWorld();
			}

			if( Input.GetKeyDown( KeyCode.H ) )
			{
				Debug.Log( "toggling HUD");
				Camera cam = NGUIManager.Instance().gameObject.GetComponent<Camera>();

				if( cam )
				{
					cam.enabled = !cam.enabled;
				}
			}
        }
        
	}
	
	public void GetCameraStartCoords(out Vector3 position, out Quaternion rotation)
	{
		position = mCameraStartPos;
		rotation = mCameraStartRot;
	}

	private void InitLanguage()
	{
		SystemLanguage systemLanguage = (SystemLanguage)PlayerPrefs.GetInt("language", (int)Application.systemLanguage);

		if( !StringManager.IsLanguageSupported(systemLanguage) )
		{
			systemLanguage = SystemLanguage.English;				
		}

		PlayerPrefs.SetInt("language", (int)systemLanguage);
		StringManager.LoadStrings(systemLanguage);
	}
	
	private void InitGrowHeap()
	{
		int magnitude = 20;
		object[] grow = new object[1*1024 * magnitude];
        for (int i = 0; i < grow.Length; ++i)
			grow[i] = new byte[1024]; // 1Kb each
		grow = null;
	}

	private void InitDirectories()
	{
        string rootDoc = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.MyDocuments);

		USER_DEFAULT_WORLD_DIR = System.IO.Path.Combine(rootDoc, "RaceTheSunWorlds");
		CACHED_WORLD_DIR = System.IO.Path.Combine(USER_DEFAULT_WORLD_DIR, "CachedCommunityWorlds");
				
		USER_WORLD_DIR = USER_DEFAULT_WORLD_DIR;
		
		Debug.Log("Default world directory: " + USER_DEFAULT_WORLD_DIR);
	}

	private void InitWorldObjects()
	{		
		shadowDistanceDefault = QualitySettings.shadowDistance;
		
		scriptComponent = gameObject.AddComponent<SpawnObjectScriptBase>();
		
		Debug.Log ("version: " + VersionString);
		introBuilding = GameObject.Find("introbuilding");
		
		InitBrassMonkey();
		
        Instantiate(mHudTemplate);
        RaceTheSunHUD.Instance().Init();

		mCameraStartRot = cameraStartTransform.rotation;
		mCameraStartPos = cameraStartTransform.position;
		
		FastBloom c = (FastBloom)primaryCamera.GetComponent("FastBloom");

		if( c )
        {
			c.enabled = true; 
		}
		else  Debug.Log ("Couldn't find FastBloom component");
		
		SunPivot pivot = ((GameObject)Instantiate(SunPivotPrefab.gameObject, Vector3.zero, SunPivotPrefab.transform.rotation)).GetComponent<SunPivot>();
		
		sunPivot = pivot;
		
		pivot.Init();
		


        InitializeGameModeList();
	}
	
	private void InitAudioSettings()
	{
		AudioSettings.speakerMode = AudioSettings.driverCaps;
		Debug.Log("Speaker mode: " + AudioSettings.speakerMode);
	}


	IEnumerator DoLoadSequence()
	{
		float startTime = Time.realtimeSinceStartup;

		//init hardware specific stuff
#if !UNITY_PS3 && !UNITY_WIIU && !UNITY_PSVITA && !UNITY_PSP2
        RTSInput.InitializeInput();
#endif
      
  
        InitAudioSettings();


        NGUICam = GameObject.Find("NGUICamera");
        
        if( NGUICam )	//loaded up
        {
            guiManager = NGUICam.GetComponent<NGUIManager>();
			Destroy(guiManager.gameObject.GetComponent<AudioListener>());
            guiManager.Init();
        } 
		yield return null;




		yield return null;


        NGUIManager.Instance().screen_Launch.DoStartupInit();

        Debug.Log ("NGUI Initialized Time: " + Time.realtimeSinceStartup);
      
		SaveGame.Init();
		
            InitDirectories();
       
		InitPlatform();
	
		InitLanguage();
        
		InitGrowHeap();
		
		

	
		while( Platform.IsSignedIn() == null )
		{
			yield return null;
		}
		
        Debug.Log("GameState.DoLoadSequence() SignedIn() value: " + Platform.IsSignedIn() );

                
				Dictionary<string, System.Object> localData = null;
				yield return StartCoroutine( Platform.DoLoadLocal( (SaveGame.SaveKeyValue[] keys) => 
				{ 
		
					localData = SaveGame.KeyListToDictionary( keys );
				}
				
				) );
		
				Debug.Log( "Current Resolution: " + Screen.currentResolution.width + "," + Screen.currentResolution.height + " Window size: " + Screen.width + "," + Screen.height );

				Dictionary<string, object> onlineData = null;
				yield return StartCoroutine( Platform.DoLoadOnline((SaveGame.SaveKeyValue[] keys) => {		
					onlineData = SaveGame.KeyListToDictionary(keys);
		
					Dictionary<string, System.Object> fullData = SaveGame.MergeSaveDataDictionary(localData, onlineData);
					SaveGame.Load(fullData);
					Debug.Log( "Loaded and merged online save file." );
		
				},
				(string failReason) => {
		
					Debug.Log("Didn't load cloud save. Reason: " + failReason);
		
					SaveGame.Load(localData);
			}) );

		Debug.Log("Initializing Cylelin User...");
        CylelinUser.Instance();

		InitWorldObjects();

		MovementManager.init();

        GameEventStateManager.Init();

        PreLoadWorldDefs();


		Debug.Log("Loading launch screen...");
		GotoLaunchScreen(false);
		
		Debug.Log("Initializing GameState.mStats");
		
		mStats = new PlayerCurrentStats();
		
		mStatsLogic.InitializeStats(mStats);
		
		if(mStats == null)
			Debug.LogError("GameState.mStats was null after initialization!");

        StartCoroutine( Platform.GetServerInfo( new OnServerInfoFetched(OnServerInfoReceived), new OnServerInfoFailedDelegate(OnServerInfoFailed)) );
		

		Debug.Log("Loading options...");
		
		SerializeOptions(false);
		
		SpawnMusicGenerator();
        string buildType = VersionString + "_" + GetSkuCode();

        Analytics.Init(buildType);
		Analytics.TrackPageView("GameLaunch");

		WorldSpawnManager.StaticInit();
		
		NGUIManager.Instance().SetupSpecialInputStrings();
		
		if(mStats == null)
			Debug.LogError("GameState.mStats was null at the end of DoLoadSequence()");

		float timeDiff = Time.realtimeSinceStartup - startTime;
		
		float logoTimeLeft = 4.0f - timeDiff;
		
		if( logoTimeLeft > 0 )
		{		
			yield return new WaitForSeconds(logoTimeLeft);
		} 

		NGUIManager.Instance().screen_Launch.FadeOutSplashScreen();
		
		loadSequenceDone = true;
	}

    private Dictionary<string, WorldDefinition> preloadedWorldDefs = new Dictionary<string,WorldDefinition> ();
	
    private void PreLoadWorldDefs()
    {
        for (int i = 0; i < mAllGameTypes.Count; ++i)
        {
            WorldInfo info = mAllGameTypes[i];

            if ( info.optimizedLoad )
            {
                string filename = info.optimizedLoad ? info.localFile.name + "_optimized" : info.localFile.name;
                preloadedWorldDefs.Add(info.localFile.name, WorldSaveLoad.LoadFromFile(filename, false, BUILTIN_WORLD_DIR, false).worldDef);
            }
        }
    }
	
	private void ReadCommandlineArgs()
	{
		

		string [] args = System.Environment.GetCommandLineArgs();
		
        for( int i = 0; i < args.Length; ++i )
        {
			if( args[i] == "reset" )
			{
				Debug.LogWarning("Resetting playerprefs and settings!");
				
				PlayerPrefs.DeleteAll();
				
				SaveGame.needsReset = true;
				
				PlayerPrefs.Save();
			}
		}
		
		Debug.Log("Commandline: " + System.Environment.CommandLine);

        NativeInterface.DoNativeInit();
		

		
	}
	
	public static GameState Instance()
	{
		if( m_Singleton == null )
		{
			m_Singleton = (GameState)FindObjectOfType(typeof(GameState));
		}
		
		return m_Singleton;
	}
	
	public void SerializeOptions(bool save)
	{	
		
		int musicVolume = (int)(mOptions.mMusicVolume * 100.0f);
		int sfxVolume = (int)(mOptions.mSfXVolume * 100.0f);
        
		SaveGame.SerializeItem(ref musicVolume, SaveKeys.option_MusicVolume, save, 100);
		SaveGame.SerializeItem(ref sfxVolume, SaveKeys.option_SFXVolume, save, 100);
		
		if(!save)
		{
			mOptions.mMusicVolume = musicVolume / 100.0f;
			mOptions.mSfXVolume = sfxVolume / 100.0f;
		}
		
		if(save)
		{
			SaveGame.Save(false, false, false);
		}
			
	}


	public float GetRotationPct()
	{
		if( !sunPivot )
			return 0;
		
		
		return (sunPivot.transform.rotation.eulerAngles.z - mMinSunAngle) / (mMaxSunAngle - mMinSunAngle);
	}
	
	public WorldSpawnManager SpawnManager()
	{
		return mSpawnManager;
	}
	

	
	IEnumerator DoRoundProgressionSequence()
	{
		while(sunPivot && !sunPivot.SunIsSet())
      	   yield return null;

		yield return null;
	}
	
	private void SetGameState(CurrentGameState state)
	{
		mCurrentState = state;
        RaceTheSunHUD.Instance().SetState(state);
		
		if( mMusicGenerator )
        {
            mMusicGenerator.SetGameState( state );
        }

        if( guiManager )
        {
            guiManager.NotifyStateChange( state );
        }
	}
	
	public void SetPaused( bool paused )
    {
        if( paused != bPaused )
        {
            bPaused = paused;

            if (mPlayer != null)
            {
                mPlayer.SetPaused(paused);
            }

            if( paused )
            {
                Time.timeScale = 0;
				if( mCurrentState == CurrentGameState.GS_Playing )
                {                  
					NGUIManager.ActivateCodeEvent("Pause_Activate");
                    NGUIManager.SetSelectedObject(NGUIManager.Instance().gameHUD.resumeButton);
                }

                if(mPlayer != null)
                    NGUIManager.Instance().screen_Objectives.UpdateSelectedAbilities(mPlayer);
            }
            else
            {
                Time.timeScale = 1;
                if( mCurrentState == CurrentGameState.GS_Playing )
                {
                    NGUIManager.ActivateCodeEvent("Pause_Deactivate");
                }
            }

            AudioListener.pause = paused;
        }
    }

    public void TogglePause()
    {
        SetPaused( !bPaused );
    }

    public void SetSystemOverlayActive(bool active)
    {
		Debug.Log("SetSystemOverlayActive: " + active);
		
		bool playingGame = mCurrentState == CurrentGameState.GS_Playing && NGUIManager.DrawingDialog();		
		
		if( active || (!active && !playingGame) )
			Instance().SetPaused( active );
		
		
		if(!active)
		{
			NGUIManager.DeactivateStandardUIDialog();
		}
        else
		{
			NGUIManager.ActivateStandardUIDialog();
		}
    }

    public bool Paused()
    {
        return bPaused;
    }

	private bool StartEditMode()
	{
		Debug.Log("starting edit mode.");
		bool success = true;
		editor = ((GameObject)Instantiate(editorPrefab.gameObject)).GetComponent<WorldEditor>();
		
		editor.Init();
		
		if( overrideParms != null )
		{
			if(overrideParms.fileName != null)
			{
				success = editor.LoadWorldDef(overrideParms.fileName, overrideParms.filePath, overrideParms);
			}
		}
		
		if(success)
		{
			SetGameState( CurrentGameState.GS_EditMode );
		} 
		
		return success;
	}
	
	public void EndEditMode(bool gotoLaunchScreen = true)
	{
		if( editor != null )
		{
			Destroy(editor.gameObject);
		}
		
		if(gotoLaunchScreen)
		{
			GotoLaunchScreen(false);
			NGUIManager.Instance().screen_Editor.EnableScreen();
		}
	}
	
	public void CleanupWorld()
	{
		OptimizedScene optimized = FindObjectOfType<OptimizedScene>();
		
		if( optimized )
		{
			DestroyImmediate( optimized.gameObject );
		}
		
		if( mSpawnManager )
    	{
        	mSpawnManager.CleanupWorld(true);
			
        	DestroyImmediate(mSpawnManager.gameObject);
    	}
		
		if(worldDef != null)
		{
			worldDef.Cleanup();
			worldDef = null;
		}
	}

	public void GotoLaunchScreen(bool doTransitionFlash)
    {
        portalSaveWorldState = null;
		inPortalWorld = false;
		
		CleanupWorld();
		
		if(mMusicGenerator)
			mMusicGenerator.StopAll();
		
        if( overrideParms != null && overrideParms.fileName != null )
        {
            // if there is an override before showing the launch
            // screen, then go directly into edit mode.
            StartEditMode();
            overrideParms = null;
        }
        else
        {
            SetGameState(CurrentGameState.GS_LaunchScreen);

            if (doTransitionFlash)
            {
                RaceTheSunHUD.Instance().DoIntroFade();
            }
        }
	}

    public void NotifyReturnedToMainMenu()
    {
    }
	
	public void BetweenRoundRelayCheck()
	{
	}
	
	public static long MsPerDay()
	{
        int min = 60 * 1000;
        int hr = min * 60;
        int day = hr * 24;

		return day;

	}
	
	public void OnServerInfoReceived(CurrentServerInfo info)
	{	
		serverInfo = info;
		
		if(serverInfo.portalWorld != null)
		{
			portalWorldData = serverInfo.portalWorld;
		}

		todaysWorldTimeLeftMS = serverInfo.dateTimeLeft;
		
		timeLeftFetchedTime = Time.time;

		DateCode = serverInfo.dateCode;
		
		NGUIManager.Instance().BroadcastMessage( "OnServerDateUpdated", SendMessageOptions.DontRequireReceiver );
		       
		// Update the Platform's Leaderboard Daily Index    
		Platform.SetLeaderboardDailyIndex(serverInfo.leaderboardIndex);

        StopCoroutine("UpdateTimeThread");     
		StartCoroutine("UpdateTimeThread");
	
	}
	
	public long GetWorldTimeLeftMS()
	{
		if( todaysWorldTimeLeftMS == -1 )
			return -1;
		
		
		long timeDiff = (long)((Time.time - timeLeftFetchedTime) * 1000);
		
		return todaysWorldTimeLeftMS  - timeDiff;
	}

    private IEnumerator UpdateTimeThread()
    {
        while (true)
        {
            yield return new WaitForSeconds( 10 );

            long timeLeft = GetWorldTimeLeftMS();
			if( timeLeft != -1 && timeLeft < 0 )
			{
                yield return StartCoroutine(Platform.GetServerInfo(new OnServerInfoFetched(OnServerInfoReceived), new OnServerInfoFailedDelegate(OnServerInfoFailed)));
			}
        }
    }

    public void OnServerInfoFailed(string message)
    {
        Debug.LogWarning("Couldnt' get server Info! Error: " + message);
    }

    private void RoundEnd()
    {
        if( mCurrentState != CurrentGameState.GS_GameOver )
        {
            SetGameState(CurrentGameState.GS_GameOver);
            
            mPlayer.EndRound();
            sunPivot.EndRound();
			
			StopCoroutine("DoRoundProgressionSequence");

        }
    }

    public void NotifyPlayerDied()
    {
		StopCoroutine("DoRoundProgressionSequence");

        RoundEnd();
    }

	public void StartRound(bool quickRestart = false)
	{
		introTitleText.text = worldDef.worldName;
		
		gameVars.Clear();
		
		QualitySettings.shadowDistance = shadowDistanceDefault;
		
		

		bool brandNewRound = !inPortalWorld && !returningFromPortalWorld;
		
		if( brandNewRound )
		{
			roundStats = new CurrentRoundStats();
			
			if( Debug.isDebugBuild )
			{
				Debug.Log("Reset Round Stats!");
			}
			roundStats.roundStartTime = Time.time;
		}
		

		if( !spawnManager )
		{
			spawnManager = ((GameObject)Instantiate(mSpawnManagerPrefab.gameObject, Vector3.zero, Quaternion.identity)).GetComponent<WorldSpawnManager>();
		}
		
		GameEventStateManager.Instance().Reset(worldDef);

		spawnManager.StartRound(worldDef);
		
		
		mPlayer = spawnManager.player;
		sunPivot.SetPlayer(mPlayer);


		if(brandNewRound)
		{
			mStatsLogic.ResetRound(mStats);		
			int multiplier = mPlayer.GetStartMultiplier();
			roundStats.multiplier = multiplier;
			mStatsLogic.UpdateStat(mStats, PlayerStatType.MultiplierReached, multiplier);
			roundStats.currentRoundMaxMultiplier = multiplier;
		}

		
		sunPivot.ResetRound(worldDef);
		mPlayer.ResetHud();
		mStatsLogic.UpdateStat(mStats, PlayerStatType.RoundsPlayed, 1);		
		
		RaceTheSunHUD.Instance().DoIntroFade();
		
		System.GC.Collect();
		
        primaryCamera.audio.Stop();
        mPlayer.MusicGenerator().StartRound();
		
        GameEventStateManager.Instance().ExecuteEvent("GameStart", scriptComponent, -1, false);
        
        
		SetGameState(CurrentGameState.GS_Playing);
		
		if(brandNewRound)
		{
			mRoundsPlayedThisSession++;
		}
		
		sunPivot.BeginRound();

        introTitleText.gameObject.SetActive(mSpawnManager.CurrentStage() == 0);

        Analytics.TrackEvent("Gameplay", "Started_Round");
		
		StartCoroutine("CountRoundTimePlayed");
		StartCoroutine("DoRoundProgressionSequence");
	}
	
	private IEnumerator CountRoundTimePlayed()
	{
		while(GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
		{
			yield return new WaitForSeconds(1.0f);
			
			mStatsLogic.UpdateStat( mStats, PlayerStatType.SecondsPlayed, 1);
		}
	}
	
	public void NotifyPlayerRestart()
    {
        if( mCurrentState == CurrentGameState.GS_GameOver )
        {
            if( overrideParms != null )
            {
                if( Debug.isDebugBuild )
                {
                    Debug.Log("Restarting with override parms: " + overrideParms.startStageIndex);
                }
            }
            
            if(portalSaveWorldState != null)
            {
                if( Debug.isDebugBuild )
                {
                    Debug.Log("Returning to world from portal: " + portalSaveWorldState.worldInfo.name);
                }
				
				inPortalWorld = false;
				CleanupWorld();				
				overrideParms = null;
				
                WorldInfo worldInfo = portalSaveWorldState.worldInfo;
				portalSaveWorldState = null;
				
				EnterGameMode(worldInfo, null, null);
            }
            else
            {
                StartRound(true);
            }
        }
	}

	public void EnterGameMode(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccesss, OnFinishLoading onFailed = null)
	{
        StartCoroutine(EnterGameModeDelayed(worldInfo, OverrideParms, onSuccesss, onFailed));
	}

    IEnumerator EnterGameModeDelayed(WorldInfo worldInfo, GameEnvironmentOverride OverrideParms, OnFinishLoading onSuccess, OnFinishLoading onFailed = null)
    {
        NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nLoading world file...", DialogType.NO_BUTTONS, null, null, null);
        
		yield return null;
		yield return null;
		
		if(mStats == null)
			Debug.LogWarning("GameState.mStats was null in EnterGameModeDelayed!");
		
		overrideParms = OverrideParms;
		Powerup.ResetAllPowerupsList();
		
		if( OverrideParms != null && Debug.isDebugBuild )
		{
			Debug.Log("Entering game mode with overrideParms. Region: " + OverrideParms.startStageIndex);
		}
		
		bPlayingApocalypseMode = worldInfo.IsBuiltInWorld() && worldInfo.localFile.name.Contains("Apocalypse");

        bool useOptimization = worldInfo.optimizedLoad;

        if (!useOptimization)
        {
            WorldSaveData save = null;
            if (worldInfo.cachedWorldData != null)
            {
                save = worldInfo.cachedWorldData;
            }
            else
            {
                save = WorldSaveLoad.LoadFromFile(worldInfo.localFile.name, false, worldInfo.localFile.folder, false);
            }
            NGUIManager.Instance().Dialog("LOADING", "Please wait...\n\nInitializing world...", DialogType.NO_BUTTONS, null, null, null);

            yield return null;
            WorldSaveLoad.PostLoadWorldDef(save.worldDef, false);

            worldDef = save.worldDef;
        }
        else
        {
            worldDef = preloadedWorldDefs[worldInfo.localFile.name];
            if (worldDef == null)
            {
                Debug.LogError("Couldn't find precached worldDef for :" + worldInfo.localFile.name);
                yield break;
            }

            Debug.Log("Load optimized level");
            Application.LoadLevelAdditive(worldInfo.localFile.name);
            yield return null;

            worldDef = WorldSaveLoad.PostLoadWorldScene(worldDef);
        }
        
        NGUIManager.Instance().DialogClose();

        if (worldDef != null)
		{
			if(!inPortalWorld)
			{
				currentMasterWorldInfo = worldInfo;
			}
			
			GotoModeStart();
			
			if( onSuccess != null )
			{
				onSuccess();
			}
		}
		else
		{
			if( onFailed != null )
			{
				onFailed();
			}
		}
	}



	
	public bool RegionClearedShouldContinue()
	{
		if(portalSaveWorldState != null)
		{
			StartCoroutine(ReturnFromPortalSequence());

			return false;
		}
		return true;
	}

	private IEnumerator ReturnFromPortalSequence()
	{
		returningFromPortalWorld = true;
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1.0f, 2.0f, 1.0f);
		
		yield return new WaitForSeconds(1.0f);
		

		CleanupWorld();
		
		GameEnvironmentOverride overrideParms = new GameEnvironmentOverride();
		overrideParms.startStageIndex = portalSaveWorldState.region + 1;
		
		inPortalWorld = false;
		mPlayer.hudObj.portalIndicatorObj.SetActive(false);
		
		EnterGameMode(portalSaveWorldState.worldInfo, overrideParms, delegate 
		{
			portalSaveWorldState = null;
			this.overrideParms = null;
	
			returningFromPortalWorld = false;

			if( Debug.isDebugBuild )
			{
					Debug.Log("Returned from portal complete");
			}
			}, delegate{ Debug.LogError("Couldn't return from portal world!!");} );
	}
	
	public void GotoModeStart()
	{
	    StartRound(false);
	}
	
	public void NotifyPlayerEditMode()
    {
        if( mCurrentState != CurrentGameState.GS_EditMode )
            StartEditMode();
    }
	
	public void EnterPortalWorld()
	{
		StartCoroutine(DoPortalWorldSequence());
	}
	
	private IEnumerator DoPortalWorldSequence()
	{
		portalSaveWorldState = new SavedWorldState();
		portalSaveWorldState.region = mPlayer.Stage();
		portalSaveWorldState.worldInfo = currentMasterWorldInfo;
		
		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1.0f, 20.0f, 0.0f, "worldtransition");

		primaryCamera.transform.parent = null;
		
		yield return new WaitForSeconds(1.0f);
		
		
		overrideParms = new GameEnvironmentOverride();
		overrideParms.startStageIndex = portalSaveWorldState.region;
		
		

		CleanupWorld();
		inPortalWorld = true;
		
		
		if( Debug.isDebugBuild )
		{
			Debug.Log("Entering portal world");
		}

		
		WorldInfo portalWorldInfo = Platform.GetPortalLevelInfo();
		
		if( portalWorldInfo != null )
		{
			if( Debug.isDebugBuild )
			{
				Debug.Log("Entering portal world: " + portalWorldInfo.name);
			}
			
			Instance().EnterGameMode( portalWorldInfo, overrideParms, null, () => { PortalWorldFailed("Portal world launch failed."); } );
		}
		else
		{			
			PortalWorldFailed("No workshop portal world info available");					
		}
	}
	
	public void PortalWorldSucceeded()
	{
		StartCoroutine(EnteredPortalWorld());
	}
	
	public void PortalWorldFailed(string failMessage)
	{
		Debug.Log("Couldn't load mod world: " + failMessage);
		
		overrideParms = new GameEnvironmentOverride();
		overrideParms.startStageIndex = portalSaveWorldState.region;
		
		WorldInfo worldInfo = mLocalPortalWorlds[0];
		

		
		EnterGameMode(worldInfo, overrideParms, delegate {StartCoroutine(EnteredPortalWorld()); }, delegate { Debug.LogWarning("Couldn't load local portal world!"); } );
	}
	
	private IEnumerator EnteredPortalWorld()
	{
		roundStats.enteredPortal = true;
		
		RaceTheSunHUD.Instance().CancelScreenFade("worldtransition");
		
		string worldName = worldDef.worldName != null ? worldDef.worldName : "Unnamed World";
		string author = worldDef.worldAuthor != null ? worldDef.worldAuthor : "Unknown Author";
		
		NGUIManager.Instance().UserWorldMsg_Activate(worldName, author);
		
		yield return new WaitForSeconds(3.0f);
		

		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0.25f, 0.25f, 0.5f);
		
		yield return new WaitForSeconds(0.25f);

		NGUIManager.Instance().UserWorldMsg_Deactivate();
		
		mPlayer.hudObj.portalIndicatorObj.SetActive(true);
		
	}

    public bool ShouldShowEmailSubscriptionPopup()
    {
        if (SaveGame.GetInt(GameState.emailDontAskKey, 0) == 1)
        {
            return false;
        }

        return !bAskedForEmailThisSession && mRoundsPlayedThisSession > 5;
    }
	public int GetDateSeed()
	{
		if( FixedSeed >= 0)
			return FixedSeed;

		if(DateCode == -1)
			DateCode = System.DateTime.Now.DayOfYear;
	
		
		return (int)DateCode;
	}
	
	public static string GetSkuCode()
	{
		return "unknownsku";		
	}
	
	public delegate void OnFinishLoading();
	
	
	public IEnumerator CheckForGameUpdate()
	{ 


	    string url = "http://game-backend.example/Backend/GetGameVersion.php";
		WWWForm form = new WWWForm();
			form.AddField("game", "rts");
		
		string platform = "unknown";
		if(Application.platform == RuntimePlatform.OSXPlayer)
			platform = "mac";
		else if(Application.platform == RuntimePlatform.WindowsPlayer)
			platform = "pc";
		
		
		form.AddField("platform", platform);

	    WWW www = new WWW(url, form);
	    yield return www;
	
		float newVersion;
	
	    if( www.error == null && float.TryParse( www.text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newVersion) )
	    {
			float myVersion = float.Parse(VersionString, System.Globalization.CultureInfo.InvariantCulture);
			
			if( myVersion < newVersion )
				bNewVersionAvailable = true;
	    }
		
		
		bFinishedVersionCheck = true;
		
	
	}
	

    private void SpawnMusicGenerator()
    {
 	   if( mMusicGeneratorPrefab && !mMusicGenerator )
		{
			GameObject obj = (GameObject)Instantiate(mMusicGeneratorPrefab.gameObject, Vector3.zero, Quaternion.identity);
			
			mMusicGenerator = obj.GetComponent<MusicGenerator>();
			mMusicGenerator.Init();
			obj.transform.parent = persistentObjectRoot;
		}
	}
	
	public void ActivateLeaderboard(WorldInfo worldInfo)
	{
		StartCoroutine(NGUIManager.Instance().screen_Leaderboards.TryInitWithWorld(worldInfo));
	}
	
	public System.Object GetGameVar(string varName)
	{
		System.Object valueObject = null;
		gameVars.TryGetValue(varName, out valueObject);
		return valueObject;
	}
	
	public void SetGameVar(string varName, System.Object value)
	{
		gameVars[varName] = value;
	}

    public bool ShouldSubmitHighscore()
    {
        return currentMasterWorldInfo != null && currentMasterWorldInfo.hasLeaderboards;
    }

    public bool IsBuiltInMode()
    {
        return currentMasterWorldInfo != null && currentMasterWorldInfo.IsBuiltInWorld();
    }
	
	public bool IsApocalypseMode()
	{
		return bPlayingApocalypseMode;
	}
	
	public void OnApplicationQuit()
	{
		Debug.Log("Quitting Race The Sun...");

		Platform.Shutdown();
	}
	
	private void InitPlatform()
	{
		GameObject PlatformObj = new GameObject();
		PlatformObj.transform.parent = persistentObjectRoot;
		PlatformObj.AddComponent<PSNPlatform>();
		
		PlatformObj.SendMessage("Init");
	}
	
	int levelupCheatProgress = 0;
	
	private KeyCode[] levelUpCheat = new KeyCode[]{ KeyCode.JoystickButton2, KeyCode.JoystickButton3, KeyCode.JoystickButton4, KeyCode.JoystickButton5};

	private void CheckCheatCodeInput()
	{
		if( Input.anyKeyDown )
		{
			if(Input.GetKeyDown(levelUpCheat[levelupCheatProgress]))
			{
				levelupCheatProgress++;
			}
			else
			{
				levelupCheatProgress = 0;
			}
			
			if(levelupCheatProgress == levelUpCheat.Length)
			{
				LevelUpCheat();
				levelupCheatProgress = 0;
				
			}
		}
	}
	
	private void LevelUpCheat()
	{
		bool doEffect = false;
		
		if(mCurrentState == CurrentGameState.GS_Playing)
		{
			Debug.Log("finishing an objective!");
			mStatsLogic.ForceObjectiveFinish(mStats, -1);
			doEffect = true;
		}
		else if(NGUIManager.Instance().screen_Options.gameObject.activeInHierarchy)
		{
			mStatsLogic.ForceLevelUp(mStats);
			doEffect = true;
		}
		
        if(doEffect)
        {        
			mMusicGenerator.PlayOneShotFX(mPlayerPrefab.mTriLevelupSound, Camera.main.audio, 1.0f);
        }
		

    }


}
