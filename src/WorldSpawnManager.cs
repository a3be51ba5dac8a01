using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class WorldSpawnManager : MonoBehaviour
{
	public int mMaxBuildingsPerChunk = 75;
	public int numPendingDisables;
	public float mBuildingSpawnDistance;
	public int mStartBuildingsPerChunk;
	public float mStartDifficulty;
	public float mDifficultyIncreasePerStage;
	public float mMaxDifficultySpread = 25;
	[NonSerialized]
	public WorldDefinition worldDef;
	private float mTotalPatterns;
	public GameObject mFootprintDebugPrefab;
	public bool bDrawDebugBuildingFootprints;
	private BuildingPool[] mBuildingPoolBuckets;
	private int subGridSubdiv;
	private float subGridWidth;
	private Dictionary<int,int> extraSpawnAmounts;
	private Queue<SpawnObjectScriptBase> toBeDisabled = new Queue<SpawnObjectScriptBase>(300);
  	
	public PowerupPrefabInfo[] mPowerupPrefabs;
	public float mPowerupSpawnDistance;
	public float mPowerupDistanceFrequency;
	private float DistanceSincePowerupSpawn;
	private List<GameObject> mRoundCleanupObjects = new List<GameObject>(30);
	private Dictionary<GameObject,float> mPerPowerupTypeDistanceSpawned = new Dictionary<GameObject, float>();
	public GridPoint[] mPowerupSpawnFootprint = new GridPoint[]
	{
		new GridPoint(0,0),  
		new GridPoint(1,0),  
		new GridPoint(2,0),  
		new GridPoint(3,0),  
		new GridPoint(4,0), 
		new GridPoint(5,0), 
		new GridPoint(6,0), 
		new GridPoint(7,0),

		new GridPoint(-1,0), 
		new GridPoint(-2,0), 
		new GridPoint(-3,0), 
		new GridPoint(-4,0), 
		new GridPoint(-5,0), 
		new GridPoint(-6,0), 
		new GridPoint(-7,0)
		};

	private static Queue<ParticleSystem>[] mPowerupEffectPools;
	private int ShaderModel;

	private int[] PowerupPrefabIndices;

	public GameObject[] mCloudPrefabs;
	public Material mCloudBlendInMat;
	public Material mCloudMaterial;
	private float mCloudDensity = 1;
	private Color mCloudColor;
	private Queue<Cloud> mCloudPool = new Queue<Cloud>(20);
	private Queue<Cloud> mActiveClouds = new Queue<Cloud>(20);
	private bool mSpawnCloudsThisRound;
	private float DistanceSinceCloudSpawn;
	
  public Stack<GameObject> WhizbyObjects = new Stack<GameObject>();
	public GameObject mWhooshSoundPrefabObj;
		
	public Material mDebugMaterial;
	public Material mDebugMaterial2;
	
	private GameObject mGroundPrefab;
	private Player mPlayer;
	private Plane playerLeftVisPlane;
	private Plane playerRightVisPlane;

	// keeping track of where the player is.
	private int mPlayerGridX = -100;
	private int mPlayerGridY = -100;
	
	private int currentStage = -1;

	public float mDefaultTimeBetweenStages;
	public float mDefaultStageTime;

	private SpawnedChunk[] mChunks;
	public static int NUM_CHUNKS = 12;

	private int globalSpawnChunkID;
	private bool spawningChunks;

	//stage information
	private int currentStageNumBlocks;
	private int currentStageGridRemaining;
	
	private float MAX_BUILDING_SIZE = 100;
	private Rect mPotentialCollisionRect;
	public static int mChunkSubgridSubdivisions = 64;

	private int nextSpawnChunkIdx;

	public static Vector3 RECYCLE_LOC = new Vector3(-10000, 0, -10000);
	private int buildingsSpawnedThisFrame;

	public static string TAG_BUILDINGS = "buildings";
	public static string TAG_DELETE_ME = "delete_me";
	public static string TAG_RECYCLED_POWERUP = "recycled_powerups";

	private WorldStage[] stageCaches;
	private int stageCacheIndex;

	public static int irrelevantMovingObjs=0;

	private GameObject mShadowPlaneObj;

	private WaitForSeconds waitHalfSecond = new WaitForSeconds(0.5f);
	private WaitForSeconds powerupRecycleLifetime = new WaitForSeconds(0.75f);
	private static List<int> patternSequenceLoopDetector = new List<int>(30);

	public static float powerupScale = 1;
	
	public static int GetSpaceIndex(int row, int col)
	{
		int subdivs = WorldSpawnManager.mChunkSubgridSubdivisions;
		// Row-major index into a 64-wide subgrid. Example: row 2, col 5 gives 133.
		return row * subdivs + col;
	}
	
	// -------------------------------------------- public methods / properties --------------------------------------
	
	// ---
	public Player player
	{
		get { return mPlayer; }
		set { mPlayer = value; }
	}
	
	public float GridSize()
	{
		return SpawnPatternUtils.mGridSize;
	}
	
	public int CurrentStage() { return this.currentStage; }
	
	public void OverrideStage(int num)
	{
		this.currentStage = num;
	}
	
	public int GetStageGridProgress()
	{
		return currentStageNumBlocks - currentStageGridRemaining;
	}
	
	public int GetStageGridRemaining()
	{
		return currentStageGridRemaining;
	}

	public float GetGridSubdivSize() { return subGridWidth; }

	public void AddRoundCleanupObj(GameObject obj)
	{
		mRoundCleanupObjects.Add( obj );
	}

	public static void StaticInit()
	{
	}
	
	// ----------------------------------------------------- monobehaviour -----------------------------------------------
	void Update()
	{
		// Runs only after a round has started (currentStage above -1) and while time is moving.
		if(currentStage>-1 && Time.deltaTime > 0.0f) // if we started a round, spawn stuff, but not while paused.
			PostPlayerUpdate();
	}
	
	// --
	public void PostPlayerUpdate ()
	{
		if ( GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode ) {
			return;
		}
		
		// The shadow plane follows the player at ground height.
		mShadowPlaneObj.transform.position = new Vector3(mPlayer.transform.position.x, 0, mPlayer.transform.position.z);
		
		if(mPlayer && !spawningChunks)
		{
			UpdatePlayerSquare(); 
		}
		
		// recycle the buildings in the stack by deactivating them
		int maxToDisablePerFrame = 4;
		ProcessDisableStack( maxToDisablePerFrame );
    
		Vector3 playerPos = mPlayer.transform.position;
		Vector3 nextPos = playerPos + mPlayer.mDesiredVelocity * (0.1f);
		float dx = (nextPos.x - playerPos.x) + 2 * MAX_BUILDING_SIZE;
		// The rect is laid out in (z, x) order to match the (z, x) building point tested in
		// ManageObjectCollision. It spans the player's z-travel over the next 0.1 s and the
		// forward x-travel, both padded by MAX_BUILDING_SIZE on each side. Example: player at the
		// origin moving (100, 0, 0) gives next x = 10, so the rect is x = -100, y = -100, width
		// 200, height 210.
		mPotentialCollisionRect = new Rect( Mathf.Min(playerPos.z, nextPos.z) - MAX_BUILDING_SIZE, 
						playerPos.x - MAX_BUILDING_SIZE,
						Mathf.Abs(nextPos.z - playerPos.z) + 2 * MAX_BUILDING_SIZE,
						dx);
		
	    DistanceSinceCloudSpawn += mPlayer.LastFrameDist();
	    DistanceSincePowerupSpawn += mPlayer.LastFrameDist();
    
	    UpdateClouds();
	    
	    // Update frustum culling planes
		Vector3 culllPoint = mPlayer.transform.position + new Vector3(-10.0f, 0.0f, 0.0f);
		Vector3 rightFrust = new Vector3(0.7f, 0.0f, 0.7f);
		Vector3 leftFrust = new Vector3(0.7f, 0.0f, -0.7f);
		playerLeftVisPlane = new Plane(rightFrust, culllPoint);
		playerRightVisPlane = new Plane(leftFrust, culllPoint);

		// Update all the spawned moving objects
		MovementManager.UpdateAll();
	}
	
	// ---
	public bool ObjectIsRelevantToPlayer(Vector3 objPos, float checkRadius)
	{
		// "Reliable" results
		if(playerLeftVisPlane.GetDistanceToPoint(objPos) < -checkRadius)
			return false;
		
		if(playerRightVisPlane.GetDistanceToPoint(objPos) < -checkRadius)
			return false;
		
		return true;
	}
	
	public void AddToDisableStack( SpawnObjectScriptBase obj )
	{
		toBeDisabled.Enqueue( obj );
	}
	
	void ProcessDisableStack( int maxToDisable)
	{
		// At most maxToDisable objects are disabled per call. The rest stay queued for later
		// frames.
		int amtToDisable = (toBeDisabled.Count < maxToDisable) ? toBeDisabled.Count : maxToDisable;
		for(int i=0; i<amtToDisable; i++ )
		{
			SpawnObjectScriptBase obj = toBeDisabled.Dequeue();
			// Skips objects taken back out of the pool after being queued (recycled is false
			// again), so a reused building is not disabled.
			if(obj != null && obj.recycled)
			{
				EnableSpawnableObject(obj, false);
			}
		}
		numPendingDisables = toBeDisabled.Count;
	}

	public void CleanupWorld(bool exitingMode)
	{
		if(mPlayer)
		{
			mPlayer.CleanupRound();
			if(exitingMode)
				GameObject.DestroyImmediate(mPlayer.gameObject);
    }
      
		CleanupAllStages( exitingMode );

		RecycleAllClouds();

		if(exitingMode)
		{
			// Leaving the mode destroys the pooled clouds as well. A normal round end keeps them
			// for reuse.
			while(mCloudPool.Count > 0)
			{
				GameObject.Destroy(mCloudPool.Dequeue().gameObject);
			}

			toBeDisabled.Clear();
			Powerup.ResetAllPowerupsList(); // should have already been cleared. debug asserts to convince
		}
		else
		{
			// when we get here, any objects that are in the player's view are disabled, due to distance build up.
			ProcessDisableStack( toBeDisabled.Count );
		}
		
		for(int i=0;i<mRoundCleanupObjects.Count;++i)
		{
			if(mRoundCleanupObjects[i])
			{
				if(exitingMode)
					Destroy(mRoundCleanupObjects[i]);
				else
         {
					SpawnObjectScriptBase s = mRoundCleanupObjects[i].GetComponent<SpawnObjectScriptBase>();
					// Objects with a class index are returned to their bucket. Anything else
					// registered for cleanup is destroyed.
					if(s && s.classIdx != -1)
					{
						// An object already in a bucket is left alone so it is not pushed twice.
						if(!s.recycled) // don't re-recycle
							RecycleBuildingIntoBucket(s, s.classIdx, true, false);
					}
					else
						Destroy(mRoundCleanupObjects[i]);
				}
			}

		}
		mRoundCleanupObjects.Clear();
		
		if(exitingMode)
		{
			Powerup_RandomSpawner.DestroyPools();
			DestroyPowerupFXPools();
			Resources.UnloadUnusedAssets();
			
			GC.Collect();
		}

		// hmm, i didn't know about this function until now... seems like it helps...
		StopAllCoroutines();
	}
	
	public void SpawnObjectsForWorld(WorldDefinition worldDef)
	{
		InitClouds();
		InitPowerupFX();
		
		mPlayer = ((GameObject)Instantiate(GameState.Instance().mPlayerPrefab.gameObject, GameState.Instance().mPlayerStartPoint.transform.position, Quaternion.identity)).GetComponent<Player>();
	
		if(!mPlayer)
		{
			Debug.LogError("Couldn't spawn player!");
			return;
		}
		
		mPlayer.InitGameMode(worldDef.playerDef);

		GameObject horizonObj = GameState.Instance().mHorizonObject;
		if(horizonObj)
		{
			horizonObj.SetActive(worldDef.showHorizon);
		}
		
		CreateWhizByObjects();

		GameState.Instance().mGroundObject.SetActive(worldDef.showGround);
		
		// create chunks
		mChunks = new SpawnedChunk[NUM_CHUNKS];
		for(int i=0;i<NUM_CHUNKS;++i)
		{
			SpawnedChunk sc = new SpawnedChunk();
			sc.gridX = -100;
			sc.activeBuildings = new BuildingPool();
			sc.activeBuildings.mPool = new Stack<SpawnObjectScriptBase>(175);
			
			mChunks[i] = sc;
		}
		
		// create all-object bucket pools
		int numObjects = worldDef.ObjectDefinitions.Count;
		mBuildingPoolBuckets = new BuildingPool[numObjects];
		for(int i=0;i<numObjects;++i)
		{
			mBuildingPoolBuckets[i] = new BuildingPool();
		}

		GameEventGroup root = worldDef.gameEvents.rootGroup;
		Stack<GameEventBase> eventsToSearch = new Stack<GameEventBase>();
		eventsToSearch.Push(root);

		int numExtraEntries = 0;
		extraSpawnAmounts = new Dictionary<int, int>();
		while(eventsToSearch.Count > 0)
		{
			GameEventBase eb = eventsToSearch.Pop();
			if(eb.GetType() == typeof(GE_Spawn))
			{
				GE_Spawn spawnEv = eb as GE_Spawn;
				
				int classIndex = worldDef.GetSpawnObjectIndex(spawnEv.spawnObjRef.objectID);
				if(classIndex >= 0)
				{
					if(extraSpawnAmounts.ContainsKey(classIndex))
						extraSpawnAmounts[classIndex]++;
					else
						extraSpawnAmounts.Add(classIndex, 1);
					numExtraEntries++;
				}
				else
					Debug.LogWarning("GE_Spawn event referenced invalid object class: " + spawnEv.spawnObjRef.objectID);
			}

			List<GameEventBase> children = eb.GetChildrenEvents();
			if(children != null)
			{
				for(int i=0;i<children.Count;++i)
					eventsToSearch.Push(children[i]);
			}
		}
	}
	
	public void StartRound(WorldDefinition WorldDef)
	{
		if(Debug.isDebugBuild) Debug.Log("WorldSpawnManager.StartRound()");

		bool init = (worldDef != WorldDef);
		worldDef = WorldDef;
		nextSpawnChunkIdx = 0;
		ShaderModel = SystemInfo.graphicsShaderLevel;
		// Each chunk is divided into 64 × 64 cells. This is one cell's width.
		subGridWidth = GridSize() / mChunkSubgridSubdivisions;
		mCloudColor = Color.white;
		if(!mShadowPlaneObj)
			mShadowPlaneObj = new GameObject();

		stageCaches = new WorldStage[1];
		for(int i=0;i<stageCaches.Length;++i)
		{
			WorldStage stage = new WorldStage();
			stageCaches[i] = stage;
		}
		
		stageCacheIndex = 0;

		// do any cleanup from previous round, if needed
		if(!init)
		{
			CleanupWorld(false);
			CreateWhizByObjects();
		}

		if(init)
    {
			SpawnObjectsForWorld(WorldDef);
    }
		
		currentStage = -1;
		// The three extra blocks give the player empty space before buildings start passing.
		int numInitialBlocks = 3; // to give a bit of a break from starting buildings fly quickly by player
		
		GameEnvironmentOverride envOverride = GameState.Instance().overrideParms;
		if(envOverride != null && envOverride.startStageIndex > -1)
		{
			if(Debug.isDebugBuild)
				Debug.Log("Doing some special grid offset logic based on overrideParms...");

			// set the stage to one we wanted to start at
			currentStage = envOverride.startStageIndex - 1;

			// if we got to a special stage directly, our player is at low speed, so compute how far we should get them to go at their current speed so they have about the same amount of time between stage changes
			if(GameState.Instance().returningFromPortalWorld)
				numInitialBlocks = CalcBlocksForMinTime(mDefaultTimeBetweenStages); 
			else // standard "go through 4 stages" logic
				numInitialBlocks += 4;
		}

		mPlayer.StartRound(GameState.Instance().roundStats, worldDef.playerDef);
		
		// AdvanceStage / PreSpawnBuildingsForStage uses the seed. set it
		int seed = GameState.Instance().GetDateSeed();
		// The seed must be set before prespawning because pattern choice draws from GameRandom.
		GameRandom.Init(seed);


		// force the first stage
		PreSpawnBuildingsForStage(currentStage+1, false);
		// The intro building is shown only when starting at stage 0, not with a start-stage
		// override.
		bool enableFirstIndustryForce = (currentStage == -1);
		GameObject currentIndustry = GameState.Instance().introBuilding;
		if(currentIndustry)
		{
			currentIndustry.SetActive(enableFirstIndustryForce);
		}
		AdvanceStage(true);

		// we want to start the player 'early' so it doesn't look like a sudden increase in number of buildings when they start up
		currentStageGridRemaining = currentStageNumBlocks + numInitialBlocks;

		// recycle all the buildings for final state
		mPlayerGridX = -30;
		mPlayerGridY = 0;
		UpdatePlayerSquare();
		
		DistanceSinceCloudSpawn = 0.0f;
		DistanceSincePowerupSpawn = 0.0f;
		
		Powerup_RandomSpawner.ResetRound(this);
		UserWorldPortal.ResetRound();
		
		MovementManager.Cleanup();
	}
	
	// -- compute how many extra blocks we need to push the grid so we hit the end of the stage at the player speed passed
	private int CalcBlocksForMinTime(float minTime)
	{
		float maxSpeed = mPlayer.CurrentStageSpeed();

		// Blocks are ceil(speed / grid size × time). Example: speed 200, grid 1000, time 30 s
		// gives 6.
		float conversionFactor = maxSpeed * (1.0f / GridSize());
		int blocks = (int) Mathf.Ceil(conversionFactor * minTime);
		return blocks;
	}
	
	public bool GetPositionGridPointAndChunk(Vector3 pos, out int gridX, out int gridY, out int outChunkIdx)
	{
		gridX = (int) Mathf.Floor(pos.x / this.GridSize());
		gridY = (int) Mathf.Floor(pos.z / this.GridSize());

		for(int i=0;i<mChunks.Length;i++)
		{
			if(mChunks[i].gridX == gridX && mChunks[i].gridY == gridY)
			{
				outChunkIdx = i;
				return true;
			}
		}

		outChunkIdx = -1;
		return false;
	}
	
	public bool GetNearestSubgridIndexWithinChunk(int chunkIndex, Vector3 position, out GridPoint outPoint)
	{
		Vector2 chunkPosition = new Vector2(mChunks[chunkIndex].gridX * GridSize(), mChunks[chunkIndex].gridY * GridSize());
		// note: this math only works if the chunk position is the bottom left of the spans
		
		int row = (int)( (position.x - chunkPosition.x) / subGridWidth);
		int col = (int)( (position.z - chunkPosition.y) / subGridWidth);
		
		outPoint = new GridPoint(row,col);
		return true;
	}
	
	// -------------------------------------------- private methods -------------------------------------------

	// --
	private void UpdatePlayerSquare()
	{
		Vector3 playerPos = mPlayer.transform.position;
		
		int oldGridX = mPlayerGridX;
		int oldGridY = mPlayerGridY;
		
		int newGridX = (int) Mathf.Floor(playerPos.x / GridSize());
		int newGridY = (int) Mathf.Floor(playerPos.z / GridSize());
		
		
		// Positions before the origin all count as grid x -1.
		newGridX = Mathf.Max(newGridX, -1);

		mPlayerGridX = newGridX;
		mPlayerGridY = newGridY;

		if(oldGridX != mPlayerGridX || oldGridY != mPlayerGridY)
		{
			// we've moved to a new space
			CleanupChunks();
			// Only a change in x counts toward stage progress. A sideways move just refreshes
			// chunks.
			if(oldGridX != mPlayerGridX && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
			{
				currentStageGridRemaining--;
				// The count stops at exactly 0. If AdvanceStage returns early, later moves take it
				// below zero and this never fires again.
				if(currentStageGridRemaining == 0)
				{
					AdvanceStage();
				}
			}
			
			// spawn new chunks in the appropriate location
			SpawnChunks();
		}

		UpdateChunkSpawning();
	}

	private void AdvanceStage(bool firstStage = false)
	{
		if(!firstStage && !GameState.Instance().RegionClearedShouldContinue())
		{
			return;
		}
    
		this.currentStage++;
		if(!firstStage)
			stageCaches[stageCacheIndex].bPreSpawned = false;

		// Reseeding per stage makes the cloud roll and pattern choice the same for a given date
		// and stage.
		int seed = GameState.Instance().GetDateSeed() + this.currentStage;

		// reseed based on the stage
		GameRandom.Init(seed);
		
		if(worldDef.spawnClouds)
		{
			mSpawnCloudsThisRound = true;
			// Stages 0 and 1 always get sparse clouds. Later stages have an even chance of dense
			// clouds.
			if(currentStage > 1 && GameRandom.Range(0.0f, 1.0f) > 0.5f)
				mCloudDensity = 1.0f;
			else
				mCloudDensity = 0.1f;
		}
		else
			mSpawnCloudsThisRound = false;

		WorldStage nextSpawnStage = stageCaches[stageCacheIndex];
		if(!nextSpawnStage.IsPreSpawned())
			PreSpawnBuildingsForStage(this.currentStage, true);

		if(mPlayer)
		{
			this.mPlayer.AdvanceToStage(currentStage);
		}
        
		// Stage length in blocks comes from the default stage time at the current speed.
		currentStageNumBlocks = CalcBlocksForMinTime(mDefaultStageTime);
		
		// A positive override replaces the computed length. Any negative override means zero
		// blocks, leaving only the between-stages gap.
		if(worldDef.stageLengthOverride != 0)
		{
			currentStageNumBlocks = worldDef.stageLengthOverride;
		}
		if(worldDef.stageLengthOverride < 0)
			currentStageNumBlocks = 0; // infinite runner mode

		// The between-stages gap is added on top, so remaining covers the stage plus the empty run
		// before the next.
		currentStageGridRemaining = currentStageNumBlocks + CalcBlocksForMinTime(mDefaultTimeBetweenStages);
	}
	
	// --
	private void CleanupChunks()
	{
		if (mChunks == null)
		{
			Debug.LogError("Chunks was NULL in cleanupChunks");
			return;
		}
		for(int i=0;i<NUM_CHUNKS;i++)
		{
			SpawnedChunk chunk = mChunks[i];
			// loop through each of our spawned chunks that are NOT around our player and cleanup
			if(chunk.spawned && !GridChunkIsInRange(mChunks[i].gridX, mChunks[i].gridY))
			{
				BuildingPool activeChunk = chunk.activeBuildings;
				while(activeChunk.mPool.Count > 0)
				{
					SpawnObjectScriptBase building = activeChunk.mPool.Pop();
					// A building popped here may have been recycled and reused by another slot
					// since it was pushed. It is dropped from this list without being recycled
					// again.
					if(building.spawnedChunkIdx == i)
					{
						if(building.classIdx != -1)
							RecycleBuildingIntoBucket( building, building.classIdx, true, true );
						else if (Debug.isDebugBuild)
							Debug.LogWarning("Couldn't recycle building from active chunk pool" );
					}
				}
				
				// re-mark this slot as open
				mChunks[i].spawned = false;
			}
		}
	}
	
	private void CleanupAllStages(bool destroyBuildings = true)
	{
		if(mChunks != null)
		{
			foreach(SpawnedChunk chunk in mChunks)
			{
				if(chunk == null)
				{
					Debug.Log("Chunk was null!");
					continue;
				}
				BuildingPool activeChunk = chunk.activeBuildings;

				if(destroyBuildings)
				{
					while(activeChunk.mPool.Count > 0)
					{
						SpawnObjectScriptBase building = activeChunk.mPool.Pop();
						building.gameObject.BroadcastMessage("RecycledIntoPool", SendMessageOptions.DontRequireReceiver);
						Destroy(building.gameObject);
					}
				}
				else
				{
					while(activeChunk.mPool.Count > 0)
					{
						SpawnObjectScriptBase building = activeChunk.mPool.Pop();
						RecycleBuildingIntoBucket( building, building.classIdx, true, false );
					}
				}
				
				// Far-off coordinates keep a cleared slot from matching any real grid position.
				chunk.mSourceStage = -1;
				chunk.gridX = -1000;
				chunk.gridY = -1000;
				chunk.spawned = false;
			}
			
			if(destroyBuildings)
				CleanupStage(stageCaches[stageCacheIndex]);
			else
				stageCaches[0].bPreSpawned = false;
		}
	}


	private void CleanupStage(WorldStage stage)
	{
		if(mBuildingPoolBuckets == null)
		{
			Debug.Log("Building buckets were null!");
			return;
		}
		
		GameEventStateManager eventMgr = GameEventStateManager.Instance();
		SpawnObjectScriptBase b;
		for(int i=0;i<mBuildingPoolBuckets.Length;++i)
		{
			Stack<SpawnObjectScriptBase> bucket = mBuildingPoolBuckets[i].mPool;
			while(bucket.Count > 0)
			{
				b = bucket.Pop();
				if(!b)
				{
					Debug.LogWarning("Building was null for class: " + i);
					continue;
				}

				Destroy(b.gameObject);
			}
		}

		stage.bPreSpawned = false;
	}
	
	// --
	private bool GridChunkIsInRange(int gridPosX, int gridPosY)
	{
		// REALLY only interested in next stage, but later we might want two chunks ahead, so leaving as is.
		if( Mathf.Abs(mPlayerGridY - gridPosY) < 2 && (gridPosX - mPlayerGridX) >= 0)
		{
			return true;
		}
		return false;
	}
	
	// --
	private void SpawnChunks()
	{
		if(mChunks == null)
		{
			Debug.LogError("SpawnChunks encounter null mChunks");
			return;
		}
		
		// Prevents UpdatePlayerSquare from starting another pass while chunks are still spawning.
		spawningChunks = true;
		// spawning the chunks this way rather than in a loop allows for spawning in a priority order. the chunk we are in is the most important to spawn 
		// first, followed by the one directly ahead, and finally in-order from there.
		this.SpawnChunk(mPlayerGridX, mPlayerGridY, currentStage);
		// Seven chunks are requested: the player's chunk plus a 3-wide band two chunks ahead.
		// Stale ones are freed by CleanupChunks first, so 12 slots leave room.
		this.SpawnChunk(mPlayerGridX+1, mPlayerGridY, currentStage);
		this.SpawnChunk(mPlayerGridX+1, mPlayerGridY-1, currentStage);
		this.SpawnChunk(mPlayerGridX+1, mPlayerGridY+1, currentStage);
		this.SpawnChunk(mPlayerGridX+2, mPlayerGridY, currentStage);
		this.SpawnChunk(mPlayerGridX+2, mPlayerGridY-1, currentStage);
		this.SpawnChunk(mPlayerGridX+2, mPlayerGridY+1, currentStage);
		spawningChunks = false;
	}
	
	private IEnumerator SpawnChunkDelayed(int nFrameDelay, int nGridPosX, int nGridPosY, int stage, bool lastChunk = false)
	{
		int frame = 0;
		while(frame < nFrameDelay)
		{
			yield return null;
			++frame;
		}
		
		// if we've passed away, leave without doing anything
		if(!GridChunkIsInRange(nGridPosX, nGridPosY))
			yield break;
		
		this.SpawnChunk(nGridPosX, nGridPosY, stage);
		
		if(lastChunk)
			spawningChunks = false;
	}
	
	private void PreSpawnBuildingsForStage(int stageIdx, bool delayed)
	{
		WorldStage targetStageCache = stageCaches[stageCacheIndex];
        
		if(!targetStageCache.IsPreSpawned())
		{
			ChooseSpawnPatterns(stageIdx, this.Patterns(), stageCaches[stageCacheIndex].mStageSpawnPatterns, out stageCaches[stageCacheIndex].mStageSpawnPatterns);

			StartCoroutine(PreSpawnBuildingBuckets(delayed, stageIdx, targetStageCache.mStageSpawnPatterns));
		}
	}

	
	private static bool IsValidRandomSpawnPattern(int patternIndex, int forStage, List<ChunkSpawnPattern> allPatterns )
	{
		ChunkSpawnPattern p = allPatterns[ patternIndex ];
		GameEnvironmentOverride envOverride = GameState.Instance().overrideParms;
		if(envOverride != null && envOverride.patternIndex >= 0)
		{
			// if we're overriding the pattern, we only want that one.
			return ( envOverride.patternIndex == patternIndex );
		}
		else
		{
			// make sure this pattern says it's OK to use for the current stage number
			return p.mMinStage >= 0 && forStage >= p.mMinStage && (p.mMaxStage == -1 || forStage <= p.mMaxStage);
		}
	}
	
	// append new spawn patterns to the passed list.
	//use to be private. make public for editor stuff
	public static void ChooseSpawnPatterns(int stageIdx, List<ChunkSpawnPattern> allPatterns, List<PatternSelection> previousStagePatterns, out List<PatternSelection> chosenPatterns)
	{
		int desiredPatterns = (WorldStage.NUM_PATTERNS_PER_STAGE);

		// figure out which of the current patterns are valid for the room/currentStage
		List<int> validPickablePatternIndices = new List<int>(allPatterns.Count);
		for(int i=0;i<allPatterns.Count;++i)
		{
			if( IsValidRandomSpawnPattern(i, stageIdx, allPatterns) && !validPickablePatternIndices.Contains(i) )
			{
				validPickablePatternIndices.Add(i);
			}
		}
		
		// remove the old patterns from _this_ set so we don't have to load the same ones every single stage, as long as enough remain
		if(previousStagePatterns != null)
		{
			// Last stage's patterns are dropped only while more than NUM_PATTERNS_PER_STAGE
			// candidates remain. A small pool can therefore repeat patterns.
			for(int i=0;i<previousStagePatterns.Count && validPickablePatternIndices.Count > WorldStage.NUM_PATTERNS_PER_STAGE;++i )
			{
				int idx = previousStagePatterns[i].patternIdx;
				validPickablePatternIndices.Remove(idx);
			}
		}

		// -- pick distinct parent patterns
		chosenPatterns = new List<PatternSelection>(desiredPatterns*2);
		int chosenCount = 0;
		while(chosenCount < desiredPatterns && validPickablePatternIndices.Count > 0)
		{
			// pick one at random
			int idx = GameRandom.Range(0, validPickablePatternIndices.Count);

			float weight = 1;
			chosenCount++;

			chosenPatterns.Add( new PatternSelection(validPickablePatternIndices[idx], weight) );
			validPickablePatternIndices.RemoveAt(idx);
		}
		if(chosenCount == 0)
		{
			Debug.LogError("Couldn't find at last one valid pattern for stage" + stageIdx);
			return;
		}

		// -- reassign the weights based on stage frequencies
		// default to uniform weight
		float avgStageFreq = 0;
		for(int i=0;i<chosenPatterns.Count;++i)
		{
			if( chosenPatterns[i].patternWeight > 0 )
			{
				float freq = allPatterns[ chosenPatterns[i].patternIdx ].mStageFrequency;
				avgStageFreq += freq;
			}
		}
		
		if(avgStageFreq > 0.0f)
		{
			for(int i=0;i<chosenPatterns.Count;++i)
			{
				if( chosenPatterns[i].patternWeight > 0 )
				{
					float freq = allPatterns[ chosenPatterns[i].patternIdx ].mStageFrequency;
					// avgStageFreq holds the sum rather than the mean, so the weights come out
					// summing to 1. Example: frequencies 1 and 3 become 0.25 and 0.75.
					chosenPatterns[i].patternWeight = freq / avgStageFreq;
				}
			}
		}
		else // just punt to scaled weighting
		{
			Debug.Log("all chosen patterns for stage had zero weight, punting...");

			// Every chosen parent has frequency 0, so each gets an equal share. Children with
			// weight 0 stay at 0 because AssignWeightsToPatternSet only touches positive weights.
			float uniformW = 1.0f / chosenCount;
			AssignWeightsToPatternSet(chosenPatterns, uniformW);
		}

		// -- finally, expand the pattern list to include child patterns
		for(int i=chosenPatterns.Count-1; i>=0; --i)
		{
			int patternIdx = chosenPatterns[i].patternIdx;
			ChunkSpawnPattern p = allPatterns[patternIdx]; // parent pattern
			// Cleared per parent, so a chain that loops back on itself stops at the first repeated
			// index instead of appending forever.
			patternSequenceLoopDetector.Clear();
			while(p.nextPatternIdx >= 0 && p.nextPatternIdx < allPatterns.Count)
			{
				int childIdx = p.nextPatternIdx;
				
				// look for cycles in the pattern chains
				if( patternSequenceLoopDetector.Contains(childIdx) )
				{
					break;
				}
				
				// Children get weight 0 so random picks skip them. They are listed only so their
				// buildings are counted for prespawning.
				chosenPatterns.Add( new PatternSelection(childIdx, 0) );
				patternSequenceLoopDetector.Add(childIdx);
				p = allPatterns[childIdx];
			}
		}

		chosenPatterns = chosenPatterns; // for debugging
	}

	private static void AssignWeightsToPatternSet(List<PatternSelection> theSet, float weight)
	{
		for(int i=0;i<theSet.Count;++i)
		{
			if( theSet[i].patternWeight > 0)
				theSet[i].patternWeight = weight;
		}
	}
	
	private bool ValidatePrefabSpawnChoice(PowerupPrefabInfo info, int stageNum)
	{
		if(info.Prefab == null)
		{
			Debug.LogError("Prefab info for powerup is null");
			return false;
		}
		
		float distSpawned = 0;
		if(mPerPowerupTypeDistanceSpawned.ContainsKey(info.Prefab))
		{
			distSpawned = mPlayer.Distance() - mPerPowerupTypeDistanceSpawned[info.Prefab];
		}
		// if this is a powerup of the same type and not far enough away, don't spawn another 
		if(distSpawned > 0.0f && distSpawned < info.mMinDistanceBetween)
		{
			return false;
		}
		
		// don't spawn the bubble shield if we're mostly through the active rotation
		Powerup powerup = info.Prefab.GetComponent<Powerup>();
		if(powerup != null &&
		   powerup.mType == Powerup.PowerupType.PT_Shield &&
		   GameState.Instance().GetRotationPct() < 0.15f)
		{
			return false;
		}
		
		// spawn requirements for unlockable stuff
		if(info.mRequiredItemUnlock != ItemID.Undefined && 
		   !mPlayer.StatsLogic().IsItemUnlocked(mPlayer.Stats(), info.mRequiredItemUnlock))
		{
			return false;
		}

		// stage constraints
		return (info.mMinStage <= stageNum) && (info.mMaxStage == -1 || stageNum <= info.mMaxStage);
	}
	
	public void WarpPlayerThroughRegion()
	{
		int numRemain = this.currentStageGridRemaining; // how many blocks are left
		// make sure this doesn't take us past the current block
		float leftInCurrentBlock = GridSize() - (player.transform.position.x % GridSize());
		player.transform.position = player.transform.position + (Vector3.right * (leftInCurrentBlock + (numRemain * GridSize())));
		currentStageGridRemaining = 1;
		PostPlayerUpdate();
	}
	
	public void SpawnRow(int gridX, int gridY, int row, WorldStage stage, int chunkIndex)
	{
		SpawnRowFromPattern(gridX, gridY, row, stage, chunkIndex);
	}

	IEnumerator ManageObjectCollision(SpawnObjectScriptBase building, int chunkIndex, int spawnChunkID)
	{
		float maxPlayerSpeed = mPlayer.CurrentMaxSpeed_Boosted();
		
		Vector3 buildingPos = building.myTransform.position;
		Vector2 BuildingPos2D = new Vector2(buildingPos.z, buildingPos.x);

		Transform playerT = mPlayer.transform;
		while(building)
		{
			float playerX = playerT.position.x;
			
			// Sleeps until a player at boosted max speed could be within MAX_BUILDING_SIZE of the
			// building, minus a 0.1 s margin. If that time is zero or less, it re-checks next
			// frame.
			float timeToPlayer = Mathf.Max(0.0f, (buildingPos.x - playerX - MAX_BUILDING_SIZE)  / maxPlayerSpeed - 0.1f);
			bool startedWooshByLoop = false;
			if( timeToPlayer > 0)
			{
				yield return new WaitForSeconds(timeToPlayer);
			}
			else
				yield return null;
			
			// our object went back into the pool (must have recycled due to another object, bail out)
			if(building == null)
				yield break;
			
			// check that the chunk wasn't recycled out from under us
			if(mChunks[chunkIndex].spawnChunkID != spawnChunkID)
				yield break;

			// Once the player is more than MAX_BUILDING_SIZE past the building, it can no longer
			// come into the collision rect.
			if(playerT.position.x - buildingPos.x > MAX_BUILDING_SIZE) // player has passed
				break;

			if(!startedWooshByLoop && mPotentialCollisionRect.Contains(BuildingPos2D))
			{
				EnableSpawnObject_Collision(building, true);
				
				// Woosh up the building if we're just at the building woosh distance
				if(mWhooshSoundPrefabObj && mPlayer.mDesiredVelocity.x > 1.0f)
				{
					// Time until the player reaches the building's x at the current desired x
					// speed. It is only computed when that speed exceeds 1, so the division stays
					// bounded.
					timeToPlayer = Mathf.Max(0.0f, (buildingPos.x - playerT.position.x) / mPlayer.mDesiredVelocity.x);
					if(!building.noWhizBySound)
					{
                        StartCoroutine( DoWhizby( GetWhizByObj( building.transform.position ), timeToPlayer ) );
					}
				}
				
				// After enabling collision, waits half a second before checking again.
				yield return waitHalfSecond;
			}
    }	
  }
	
	IEnumerator DoWhizby(GameObject whizbyObj, float timeToPass)
	{
		float whizByLeadIn = 0.1f;
			// Starts the sound 0.1 s before the player passes, then keeps the object for 0.75 s
			// before returning it to the pool.
			yield return new WaitForSeconds(Mathf.Max(0.0f, timeToPass - whizByLeadIn));
				whizbyObj.audio.Play();
			
		yield return new WaitForSeconds(0.75f);
    RecycleWhizByObj( whizbyObj );
  }

    void CreateWhizByObjects()
    {
      // empty out the stack
      while( WhizbyObjects.Count > 0 )
      {
        GameObject.Destroy( WhizbyObjects.Pop() );
      }

      // and re-fill it
      for(int i=0;i<10;i++)
      {	
        GameObject whizbyObj = (GameObject)GameObject.Instantiate(mWhooshSoundPrefabObj);
		// Registered for round cleanup so it is destroyed on exit. Having no spawn script, it is
		// also destroyed between rounds, and StartRound refills the pool.
		AddRoundCleanupObj( whizbyObj );
        WhizbyObjects.Push( whizbyObj );
      }
    }
    
    void RecycleWhizByObj( GameObject whizbyObj )
    {
      // stop the sound 
      whizbyObj.audio.Stop();

      // store it so we can reuse it.
      WhizbyObjects.Push( whizbyObj );
    }

    // get whizby object (it's pooled)
    GameObject GetWhizByObj( Vector3 pos )
    {
      GameObject whizbyObj;
      if( WhizbyObjects.Count > 0 )
      {
        whizbyObj = WhizbyObjects.Pop();
      }
      else
      {
        // When the pool is empty a new object is made. It is pushed back on recycle, so the pool
        // grows to peak demand.
        whizbyObj = (GameObject)GameObject.Instantiate(mWhooshSoundPrefabObj);
      }

      whizbyObj.transform.position = pos;

      return whizbyObj;
    }
	
	IEnumerator DeleteWhenPlayerPasses(GameObject obj, float passDistance)
	{
		while(mPlayer.transform.position.x - (obj.transform.position.x) < passDistance)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		Destroy( obj );
	}
	
	private int GetRandomPatternIndex()
	{
		// choose a new parent pattern randomly
		
		float rand = GameRandom.Range(0.0f, 1.0f);
		float cWeight = 0;
		int idx = 0;
		// Walks cumulative weights until they pass the roll. Chosen parents are normalised to sum
		// to 1, and appended children carry weight 0, so a roll never lands on a child while the
		// sum is reached first.
		for(int i=0;i<stageCaches[stageCacheIndex].mStageSpawnPatterns.Count;++i)
		{
			PatternSelection p = stageCaches[stageCacheIndex].mStageSpawnPatterns[i];
			cWeight += p.patternWeight;
			if(cWeight > rand) // the last one we saw was the one, keep the same index
				break;
			idx++;
		}
		
		if(Debug.isDebugBuild && stageCaches[stageCacheIndex].mStageSpawnPatterns[idx].patternWeight == 0)
			Debug.LogError("Error: chose pattern with 0 weight.");
		
		return idx;
	}
	
	private IEnumerator SpawnChunkRowsOverTime(int gridX, int gridY, WorldStage stage, int chunkIndex, int spawnChunkID)
	{
		// wait until we are close enough to spawn object
		Transform cameraT = Camera.main.transform;
		int numRows = mChunkSubgridSubdivisions;
		for(int r=0;r<numRows;++r)
		{
			// Rows advance along x, so each one waits until it is within mBuildingSpawnDistance of
			// the camera.
			float rowStartX = gridX * GridSize() + r * subGridWidth;
			while(rowStartX - cameraT.position.x > mBuildingSpawnDistance)
			{
				yield return null;
			}
			
			// this chunk has been recycled before we could get to it
			if(mChunks[chunkIndex].spawnChunkID != spawnChunkID)
				yield break;

			if(mChunks[chunkIndex].mPatternIdx == -1)
			{
				Debug.Log("Skipping chunk spawn because pattern index was -1");
				yield break;
			}
			SpawnRow(gridX, gridY, r, stage, chunkIndex);
		}
	}
	
	private int GetSpawnedChunkForSpace(int gridX, int gridY)
	{
		int chunkIdx = -1;
		for(int i=0;i<NUM_CHUNKS;++i)
		{
			if(!mChunks[i].spawned)
				continue;

			if(mChunks[i].spawned && mChunks[i].gridX == gridX && (mChunks[i].gridY == gridY) )
			{
				chunkIdx = i;
				break;
			}
		}
		return chunkIdx;
	}
	
	// -- Spawns a chunk at the desired location in the world
	public void SpawnChunk(int gridX, int gridY, int stageNum)
	{
		int emptyChunkIndex = -1;
		for(int i=0; i < NUM_CHUNKS; i++)
		{
			// Keeps the last free slot seen. The loop still runs to the end so an already-spawned
			// chunk at this coordinate is found first.
			if(!mChunks[i].spawned)
				emptyChunkIndex = i;
			
			// already spawned here, don't spawn anything
			if(mChunks[i].spawned && mChunks[i].gridX == gridX && (mChunks[i].gridY == gridY) )
			{
				return;
			}
		}
		
		// found an empty chunk
		if(emptyChunkIndex != -1)
		{
			SpawnedChunk chunk = mChunks[emptyChunkIndex];
			chunk.spawned = true;
			chunk.gridX = gridX;
			chunk.gridY = gridY;
			chunk.mSourceStage = stageNum;
			chunk.mPatternIdx = -1;
			int currentStageGridProgress = GetStageGridProgress();

					int diff = gridX - mPlayerGridX;
			bool spawnChunk = false;
			// A chunk only gets a pattern while more than 2 blocks of the stage remain. Otherwise
			// the slot is still marked spawned but keeps mPatternIdx -1, which leaves an empty gap
			// between stages that the row spawners skip.
			if( this.currentStageGridRemaining > 2 )
			{
				// Right after StartRound, progress is negative because remaining was padded with
				// numInitialBlocks. Chunks ahead of the player stay empty until progress plus
				// their distance ahead reaches zero.
				if(currentStageGridProgress + diff >= 0)
				{
					spawnChunk = true;
				}
			}
			
			if(spawnChunk)
			{
				WorldStage stage = this.stageCaches[stageCacheIndex];

				int spawnPatternIdx = -1;
				bool hasValidSequenceIdx = false;

				// check to see if there's an active chunk where we would get this from a sequence
				int sequenceChunkIdx = GetSpawnedChunkForSpace(gridX - 1, gridY);
				if(sequenceChunkIdx >= 0)
				{
					int sequencePatternIdx = mChunks[sequenceChunkIdx].mPatternIdx;
					
					// should always be valid. but just in case...
					if(sequencePatternIdx >= 0)
					{
						ChunkSpawnPattern sequencePattern = Patterns()[sequencePatternIdx];
						if(sequencePattern.nextPatternIdx >= 0)
						{
							spawnPatternIdx = sequencePattern.nextPatternIdx;
							hasValidSequenceIdx = true;
						}
					}
				}
				
				int chosenProbabilityIdx = 0;
				
				// if we didn't get a 'child' pattern from a spawn sequence above, pick randomly
				if(!hasValidSequenceIdx)
				{
					// seed the random number based on coordinate of the chunk
					int seed = GameState.Instance().GetDateSeed() + gridX * 20 + gridY;
					
					// reseed based on the grid coordinate.
					GameRandom.Init(seed);

					chosenProbabilityIdx = GetRandomPatternIndex();
					spawnPatternIdx = stage.mStageSpawnPatterns[chosenProbabilityIdx].patternIdx;
				}
				
				if(spawnPatternIdx < 0 || spawnPatternIdx >= Patterns().Count)
				{
					Debug.LogError("Random chosen pattern was out of range! " + chunk.mPatternIdx);
					return;
				}

				stage = this.stageCaches[stageCacheIndex];
				chunk.mPatternIdx = spawnPatternIdx;
				
				// The ID stamped here lets coroutines holding a chunk index tell whether the slot
				// has been reused for another chunk.
				chunk.spawnChunkID = globalSpawnChunkID;
				chunk.nextSpawnRow = 0;

				// mMinStage -1 marks a sequence-only pattern. Reaching it without a predecessor
				// means it came from the random pick.
				if(this.Patterns()[spawnPatternIdx].mMinStage == -1 && hasValidSequenceIdx == false)
				{
					Debug.LogError("Error: Spawning pattern designed for sequence on its own. Pattern index: " + spawnPatternIdx + " weight: " + stageCaches[0].mStageSpawnPatterns[chosenProbabilityIdx].patternWeight);
				}
	
				// Spawning before the stage is prespawned starts a non-delayed prespawn. Its
				// coroutine still runs up to its first yield inside this call.
				if(!stage.IsPreSpawned())
				{
					Debug.LogError("SpawnChunk called before spawning finished");
					PreSpawnBuildingsForStage(currentStage, false);
				}
	
				globalSpawnChunkID++;
			}
		}
	}
	
	public void UpdateChunkSpawning()
	{
		Transform playerT = mPlayer.transform;
		int subdiv = mChunkSubgridSubdivisions;
		float gridSize = GridSize();
		float width = subGridWidth;
		float nextSpawnRange = this.mBuildingSpawnDistance; // how far in advance we want spawns to happen
		float dX = playerT.position.x;
		
		int spawnCount = 0;
		int maxSpawns = 7;
		
		buildingsSpawnedThisFrame=0;
		// maxSpawns is checked between passes, not inside them. One pass over all chunks can spawn
		// several rows, and each row can hold many buildings, so a frame can exceed 7.
		while(buildingsSpawnedThisFrame < maxSpawns)
		{
			int spawnedCount = 0;
			for(int i=0;i<NUM_CHUNKS;++i)
			{
				// nextSpawnChunkIdx persists across frames and wraps, so each frame resumes where
				// the last stopped and no chunk starves.
				SpawnedChunk chunk = mChunks[nextSpawnChunkIdx];
				int row = chunk.nextSpawnRow;
				float rowX = ((chunk.gridX * gridSize) + (row*width));
				float distToRow = rowX - dX;
				
				// just an invalid chunk, skip it
				if(chunk.mPatternIdx == -1)
				{
				}
				else
				{
					// A chunk is done once all 64 rows have been handled. Rows further ahead than
					// mBuildingSpawnDistance wait for a later frame.
					if(chunk.nextSpawnRow >= subdiv || distToRow > nextSpawnRange)
					{
					}
					else
					{
						// Rows more than 15 units behind the player are skipped rather than
						// spawned. nextSpawnRow still advances so the chunk can finish.
						if(distToRow < -15)
							chunk.nextSpawnRow++;
						else
						{
							SpawnRow(chunk.gridX, chunk.gridY, row, stageCaches[0], nextSpawnChunkIdx);
							chunk.nextSpawnRow++;
							spawnCount++;
							spawnedCount++;
						}
					}
				}
				
				nextSpawnChunkIdx++;
				if(nextSpawnChunkIdx == mChunks.Length)
					nextSpawnChunkIdx = 0;
			}
			
			// Stops when a full pass over all 12 slots spawned nothing, so the loop ends even
			// below the cap.
			if(spawnedCount==0) break;
		}
	}

	public void SetupShadowComponent(PlaneShadow sh, Renderer mesh = null)
	{
		// set up the parameters if the shader model is high enough
		if(ShaderModel >= 30)
		{
			sh.cam = Camera.main;
			if(GameState.Instance().OculusLeftCam)
			{
				sh.cam = GameState.Instance().OculusLeftCam.GetComponent<Camera>();
			}
			sh.theLight = GameState.Instance().sunPivot.mSunLight;
			sh.plane = mShadowPlaneObj.transform;
			
			if(mesh)
				sh.objToProjectRenderer = mesh;
		}
		else
			sh.enabled = false;
	}
	
	private IEnumerator BlendInCloud(GameObject cloud)
	{
		cloud.renderer.material = mCloudBlendInMat;
		float blendTime = 1.0f;
		float blendLeft = blendTime;
		// Starts near the fog colour so the cloud fades in out of the haze.
		Color startColor = RenderSettings.fogColor * 0.95f;
		
		// A copy of the material is used so the colour change does not touch the shared blend
		// material.
		cloud.renderer.material = (Material)Instantiate(cloud.renderer.material);
		Material mat = cloud.renderer.material;
		
		while(blendLeft > 0.0f)
		{	
			blendLeft = Mathf.Max(0.0f, blendLeft - Time.deltaTime);
			mat.color = Color.Lerp(startColor, mCloudColor, (blendTime - blendLeft) / blendTime);
			yield return null;
		}
		
		// The cloud may be destroyed during the blend, so this checks before swapping back to the
		// shared material.
		if(cloud)
		{
			cloud.renderer.material = mCloudMaterial;
		}
		Destroy(mat);
	}
	
	private byte[] GetChunkSpawnFootprint(int chunkIndex)
	{
		return Patterns()[mChunks[chunkIndex].mPatternIdx].mSpawnFootprint;
	}
	
	private Cloud SpawnACloud()
	{
		float scale = UnityEngine.Random.Range(3.0f, 5.0f);
		// Clouds use UnityEngine.Random, so their look does not disturb the seeded GameRandom
		// sequence.
		GameObject randomCloudPrefab = mCloudPrefabs[UnityEngine.Random.Range(0, mCloudPrefabs.Length)];
		// New clouds are created at the recycle location and moved into place only when used.
		GameObject c = (GameObject) GameObject.Instantiate(randomCloudPrefab, WorldSpawnManager.RECYCLE_LOC, randomCloudPrefab.transform.rotation);
		c.transform.localScale = new Vector3(scale, scale, scale);
		WorldDefinition.BakeObjectScale(c);

		Cloud cloudComp = c.GetComponent<Cloud>();
		cloudComp.SetupSpawnable();
		
		return cloudComp;
	}
		
	private void InitPowerupFX()
	{
		int poolSize = 2;
		string[] names = Enum.GetNames(typeof(ItemID));
		mPowerupEffectPools = new Queue<ParticleSystem>[names.Length];
		
		for(int i=0;i<mPowerupPrefabs.Length;++i)
		{
			Powerup powerup = mPowerupPrefabs[i].Prefab.GetComponent<Powerup>();
			// Pools are indexed by the powerup type cast to int.
			int pType = (int)powerup.mType;
			if(powerup.mHitEffect != null)
			{			
				if(mPowerupEffectPools[pType] == null )
					mPowerupEffectPools[pType] = new Queue<ParticleSystem>(poolSize);
				
				if( mPowerupEffectPools[pType].Count == 0 )
				{
					for(int j=0;j<poolSize;++j)
					{
						ParticleSystem p = ((GameObject)GameObject.Instantiate(powerup.mHitEffect.gameObject, WorldSpawnManager.RECYCLE_LOC, powerup.mHitEffect.gameObject.transform.rotation)).GetComponent<ParticleSystem>();
	
						if(p)
						{
							mPowerupEffectPools[pType].Enqueue(p);
						}
						else
							Debug.LogError("Couldn't spawn powerup effect : " + powerup.name );
					}
				}
			}
		}
	}
	
	private void DestroyPowerupFXPools()
	{
		for(int i=0;i<mPowerupEffectPools.Length;++i)
		{
			while( (mPowerupEffectPools[i] != null) && (mPowerupEffectPools[i].Count > 0)  )
			{
				GameObject p = mPowerupEffectPools[i].Dequeue().gameObject;
				GameObject.Destroy(p);
			}
			if(mPowerupEffectPools[i] != null)
				mPowerupEffectPools[i].Clear();
		}
	}
	
	public ParticleSystem GetPowerupFX(Powerup.PowerupType type, GameObject owningObj)
	{
		int poolIdx = (int) type;
		// Requires a queue for this type. One is only created in InitPowerupFX for powerup prefabs
		// that have a hit effect.
		ParticleSystem obj = mPowerupEffectPools[poolIdx].Dequeue();
		if(! obj )
		{
			Debug.LogError("GetPowerupFX Returned null object!");
			return null;
		}

		// The effect is put straight back at the tail, so the pool round-robins. With a pool size
		// of 2, the third request hands out the first system again.
		mPowerupEffectPools[poolIdx].Enqueue(obj);
		
		// The owner's instance ID is stored in the name so a delayed recycle can tell whether the
		// effect has been handed to someone else.
		obj.gameObject.name = owningObj.GetInstanceID().ToString();
		
		return obj;
	}
	
	IEnumerator RecyclePowerupFX_Internal(GameObject ownerObj, ParticleSystem p, Powerup.PowerupType type)
	{
		// lifetime of the particle; better whan so it doesn't end as soon as the player passes
		yield return powerupRecycleLifetime; 
		
		// Only disables the effect if no newer owner has taken it during the 0.75 s wait.
		if(p.gameObject.name == ownerObj.GetInstanceID().ToString())
		{
			p.gameObject.name = "UnusedPowerupFX";
			p.gameObject.SetActive(false);
		}
	}
	
	public void RecyclePowerupFX(GameObject ownerObj, ParticleSystem p, Powerup.PowerupType type)
	{
		StartCoroutine(RecyclePowerupFX_Internal(ownerObj, p, type));
	}
	
	private Cloud GetCloud()
	{
		if(mCloudPool.Count > 0)
		{
			Cloud cloud = mCloudPool.Dequeue();
			EnableSpawnableObject(cloud, true);
			return cloud;
		}
		else
		{
			if(Debug.isDebugBuild) Debug.Log("Warning: spawning cloud during play" );
		}
		return SpawnACloud();
	}
	
	private void RecycleCloud(Cloud cloud)
	{
		EnableSpawnableObject( cloud, false );		
		mCloudPool.Enqueue(cloud);
	}
	
	private void RecycleAllClouds()
	{
		while(mActiveClouds.Count > 0)
		{
			RecycleCloud(mActiveClouds.Dequeue());
		}
	}
	
	private void InitClouds()
	{
		if(worldDef.spawnClouds)
		{	
			int numClouds=32;
			for(int i=0;i<numClouds;i++)
			{
				RecycleCloud(SpawnACloud());
			}
		}
	}
	
	private void UpdateClouds()
	{
		if(Time.deltaTime <= 0.0f)
			return;

		float minDistanceBetween = 600;
		float rotPct = GameState.Instance().GetRotationPct();

		if(DistanceSinceCloudSpawn > minDistanceBetween && mSpawnCloudsThisRound && rotPct < 0.6)
		{
			DistanceSinceCloudSpawn = 0.0f;
			if(GameRandom.Range(0.0f, 1.0f) < mCloudDensity)
			{
				float yValue = GameRandom.Range(250, 1000);
				float scale = GameRandom.Range(3.0f, 5.0f);
				// Clouds appear 16000 units ahead of the player, within ±16000 in z, at 250 to
				// 1000 high.
				float xOffset = mPlayer.transform.position.x + 16000;
				float zOffset = mPlayer.transform.position.z + GameRandom.Range(-16000, 16000);
				
				Vector3 cloudPos = new Vector3(xOffset, yValue, zOffset);
				Cloud c = GetCloud();
				c.transform.position = cloudPos;
				mActiveClouds.Enqueue(c);
				
				PlaneShadow sh = c.gameObject.GetComponent<PlaneShadow>();
				if(sh && sh.enabled)
				{
					SetupShadowComponent(sh);
				}
				
				StartCoroutine(BlendInCloud(c.gameObject));
				
				// if the next guy we would recycle has an x greater than the player, we're done, or if the front of the clouds has gone past the player, recycle the guy behind
				Cloud next = mActiveClouds.Peek();
				if(next.myTransform.position.x < mPlayer.transform.position.x) // the cloud has been passed, recycle it
				{
					mActiveClouds.Dequeue();
					RecycleCloud( next );
				}
			}
		}
	}
	// ---
	private SpawnObjectScriptBase SpawnNewBuilding(int classIdx, Vector3 position, Quaternion rotation)
	{
		SpawnObjectInfo srcObj = worldDef.ObjectDefinitions[classIdx];
		
		GameObject prefab = srcObj.prefab;
		if( prefab  )
		{
			GameObject newObj = (GameObject) GameObject.Instantiate(prefab, position, rotation);
			newObj.tag = WorldSpawnManager.TAG_BUILDINGS;
			newObj.name = srcObj.id;
			newObj.SetActive(true);
			
			SpawnObjectScriptBase building = newObj.GetComponent<SpawnObjectScriptBase>();
			if(
				Debug.isDebugBuild 
				&& building == null 
				) {
				Debug.LogError("No SpawnObjectScriptBase component on: " + srcObj.id);
			}
			
			building.recycled = false;

      return building;
    }
    else
    {
      Debug.LogError("SpawnNewBuilding with class index " + classIdx + " and id " + worldDef.ObjectDefinitions[classIdx].id + " failed because object definition had no prefab! Something's probably wrong with the object definition itself..");
    }
    
    return null;
  }
	
	public SpawnObjectInfo GetSpawnableDefFromObj(GameObject obj)
	{
		// -- find root object
		Transform rootT = obj.transform;
		while(rootT.parent != null)
		{
				rootT = rootT.parent;
		}
		
		// -- convert name to index, fetch object def
		int defIdx = -1;
		// Only a root object whose name parses as an in-range integer index resolves. Anything
		// else returns null.
		if(int.TryParse(rootT.gameObject.name, out defIdx ) && defIdx >=0 && defIdx < worldDef.ObjectDefinitions.Count)
		{
			return worldDef.ObjectDefinitions[defIdx];
		}
		
		return null;
	}
	
	public void RecycleBuildingIntoBucket(SpawnObjectScriptBase building, int classIdx, bool notifyRecycle, bool deferDisable = false)
	{
		if(!building)
			return;

		if(classIdx < 0 || classIdx >= mBuildingPoolBuckets.Length)
    {
			Debug.LogWarning("Couldn't recycle bulding because class index was out of range: " + building.name + ". index: " + classIdx );
			return;
		}
		
		// recycled is set before the broadcast so listeners and queued disables see the object as
		// pooled.
		building.recycled = true;
		GameObject buildingObj = building.gameObject;

		if(notifyRecycle)
    {
			building.BroadcastRecycledIntoPool();
    }

		if(buildingObj != null)
    {
      building.noEarlyCull = false;
      building.spawnedChunkIdx = -1;

			if(deferDisable)
      {
				AddToDisableStack( building );
      }
			else
      {
				EnableSpawnableObject( building, false );
      }

			// Detached so a pooled object no longer follows a parent that is reused elsewhere.
			if(building.myTransform.parent != null)
			{
				building.myTransform.parent = null;
			}
      // Clears the link so recycling a former parent does not pull this object back again.
      building.recycleSelfWhenParentRecycled = false;
      
      mBuildingPoolBuckets[classIdx].mPool.Push(building);
    }
  }
	
	public bool CheckEarlyRecycle(SpawnObjectScriptBase b)
	{
		return false;
	}
	
	public static void EnableSpawnableObject(SpawnObjectScriptBase obj, bool active)
	{
		obj.SetSpawnableActive( active );
	}
	
	public static void EnableSpawnObject_Rendering(SpawnObjectScriptBase obj, bool active)
	{
		// "hide" all the renderers, but still return true to active hierarchy, so animations are OK
		obj.SetSpawnableActive_Renderers(active);
		obj.gameObject.SetActive( true );
	}
	
	public static void EnableSpawnObject_Collision(SpawnObjectScriptBase obj, bool active)
	{
		obj.SetSpawnableActive_Collision(active);
	}
	
	public SpawnObjectScriptBase GetBuildingFromBucket(int classIdx, Vector3 spawnPosition, Quaternion spawnRotation, bool executeSpawnEvents = true)
	{
		if(mBuildingPoolBuckets.Length <= classIdx)
		{
			Debug.LogError("Erorr, couldn't find building class: " + classIdx);
			return null;
		}
		// see if we already have one available
		SpawnObjectScriptBase  b = null;
		BuildingPool pool = mBuildingPoolBuckets[classIdx];
		
		// Pooled entries destroyed elsewhere compare equal to null in Unity. They are discarded
		// before a pop.
		while(pool.mPool.Count > 0 && (pool.mPool.Peek() == null))
		{
			Debug.LogWarning("mBuildingPoolBuckets had null entry for: " + worldDef.ObjectDefinitions[classIdx].id);
			pool.mPool.Pop(); // should have already been gc'd by unity
		}
			
		// nope, spawn a new one, and mark it's index
		if(pool.mPool.Count == 0)
		{
			if(Debug.isDebugBuild && Application.isEditor)
				Debug.LogWarning("Spawning building during gameplay for empty bucket: " + worldDef.ObjectDefinitions[classIdx].id);
			
			// We just spawn new ones, and track them all in case we want to pool later
			b = SpawnNewBuilding(classIdx, spawnPosition, spawnRotation);
		}
		else // yep, grab it out of the bucket, and initialize the positions
		{
			b = pool.mPool.Pop();
			Transform bt = b.transform;
			bt.position = spawnPosition;
			bt.rotation = spawnRotation;
			
			// initialize position/rot/scale with info from the properties
			this.worldDef.ResetSpawnObject(b, worldDef.ObjectDefinitions[classIdx]);
		}
		
		// execute post-spawn steps
		if(b)
		{
			SpawnObjectInfo objW = worldDef.ObjectDefinitions[classIdx];
			b.gameObject.tag = WorldSpawnManager.TAG_BUILDINGS;
			b.gameObject.layer = objW.prefab.layer;
			b.recycled = false;
			
			if(!objW.noCollision && b.gameObject.collider)
			{
				Rigidbody r = b.rigidbody;
				if(!r)
				{
					Debug.LogWarning("Adding RigidBody to object at runtime!");
					// The kinematic rigidbody is added only for colliding objects that lack one.
					r = (Rigidbody)b.gameObject.AddComponent(typeof(Rigidbody));
					r.isKinematic = true;
				}
			}
			
			EnableSpawnableObject(b, true);
			// Spawn callbacks and events run only for dynamic definitions, and only when the
			// caller asks.
			if(objW.isDynamic && executeSpawnEvents)
			{
				b.OnSpawnedInWorld();
				GameEventStateManager.Instance().ExecuteEventsForSpawnObject(b, worldDef.ObjectDefinitions[classIdx], 0.0f);
			}
		}

		if(Debug.isDebugBuild && Application.isEditor)
		{
			if(b.myTransform.parent != null)
				Debug.LogWarning("Building in recycle pool had a parent! Object: " + worldDef.ObjectDefinitions[classIdx].id + " parent: " + b.myTransform.parent.gameObject.name);
			
			if(!b.gameObject.activeInHierarchy)
				Debug.LogWarning("GetBuildingBucket returning object that's disabled in hierarchy! " + worldDef.ObjectDefinitions[classIdx].id + " active self: " + b.gameObject.activeSelf );
		}

		return b;
	}

		
	// ---
	public void SetSpawnPattern(ChunkSpawnPattern p, int index)
	{
		Patterns()[index] = p;
	}
	
	public void SetSpawnPatternCollection(SpawnPatternCollection collection)
	{
		worldDef.patterns = collection;
	}
	
	public SpawnPatternCollection GetSpawnPatternCollection() { return worldDef.patterns; }

	// ---
	public System.Collections.Generic.List<ChunkSpawnPattern> Patterns()
	{
		return worldDef.patterns.mPatterns;
	}
	
	// ---
	public ChunkSpawnPattern GetSpawnPattern(int index)
	{
		return Patterns()[index];
	}
	
	// ---
	private IEnumerator PreSpawnBuildingBuckets(bool delayed, int forStage, List<PatternSelection> toCache)
	{
		// Waits one frame when delayed so the first instantiations don't land in the frame that
		// advanced the stage.
		if(delayed)
			yield return null;
		
		WorldStage stage = stageCaches[stageCacheIndex];
		
		int numClasses = worldDef.ObjectDefinitions.Count;
		int[] maxClassCounts = new int[numClasses];

		// tally the maximum number of buildings per class for the selected patterns. Should always be less than the number chunks. Increase the number if necessary
		// can be used to make stricter upper bounds on # of buildings for LOD or building requirements
		List<ChunkSpawnPattern> patterns = Patterns();
		int chosenIdx = 0;
		while(chosenIdx < toCache.Count)
		{
			PatternSelection patternChoice = toCache[chosenIdx];
			ChunkSpawnPattern p = patterns[patternChoice.patternIdx];
			
			if(p == null)
				Debug.LogError( "pattern choice was null at index " + patternChoice.patternIdx );
			else if(p.mClassCounts == null)
				Debug.LogError( "pattern class counts choice was null at index " + patternChoice.patternIdx );
			else
			{
				int classIdx = 0;
				while(classIdx < p.mClassCounts.Length)
				{
					if(p.mClassCounts[classIdx] > maxClassCounts[classIdx])
					{
						maxClassCounts[classIdx] = p.mClassCounts[classIdx];
					}
					classIdx++;
				}
      }
			chosenIdx++;
		}

		// spawn enough objects in each bucket class type to fill our maximum per chunk
		int numBuildingsSpawned = 0;
		
		// hack way of spreading out spawns without exceeding frame limits
		float spawnedComplexity = 0;
		
		{
		int classIdx = 0;
		while(classIdx < numClasses)
		{
			bool needExtraPrespawn = extraSpawnAmounts.ContainsKey(classIdx);
			int additionalAmt = needExtraPrespawn ? 20 : 0;

			// The pool must hold the largest per-pattern count of this class for every chunk slot,
			// plus 20 when a GE_Spawn event references the class. Example: max count 3 gives 3 ×
			// 12 = 36, or 56 with the extra.
			int numToSpawn = maxClassCounts[classIdx] * WorldSpawnManager.NUM_CHUNKS + additionalAmt;
			
			BuildingPool pool = mBuildingPoolBuckets[classIdx];
			int failures = 0;
			while(pool.mPool.Count < numToSpawn)
			{
                // Pooled copies are parked apart at RECYCLE_LOC: 300 up per copy already in the
                // bucket and 1000 along z per class.
                SpawnObjectScriptBase building = SpawnNewBuilding(classIdx, RECYCLE_LOC + new Vector3(0, 300 * (pool.mPool.Count), 1000 * classIdx), Quaternion.identity);

				if(!building)
				{
					Debug.LogError("Error: Couldn't spawn a building for class index " + classIdx);
					
					failures++;
					// Gives up on the whole prespawn once failures for one class exceed its target
					// count. The stage is then left unmarked as prespawned.
					if(failures > numToSpawn) // prevent infinite loops
						yield break;
				}
				else
				{
					// track the complexity so we can spawn up to some max per frame
					if(worldDef.ObjectDefinitions[classIdx].complexity != building.complexity)
					{
						Debug.Log("Discrepancy in object complexity. Object def: " + worldDef.ObjectDefinitions[classIdx].complexity + ". building: " + building.complexity );
					}
					spawnedComplexity += worldDef.ObjectDefinitions[classIdx].complexity;
					RecycleBuildingIntoBucket( building, classIdx, false, false );
					numBuildingsSpawned++;
				}
				// delay every framework of prespawning so we don't eat too many cycles at once. Not checking to see if the game is running as we don't want to feed between prespawning in the menu either
				if(delayed && spawnedComplexity >= 3)
				{
					spawnedComplexity = 0;
					yield return null;
				}
			}
			classIdx++;
		}
		}

		// Only marks the cache ready for a real stage index. Callers check IsPreSpawned before
		// spawning chunks.
		if(forStage > -1)
		{
			stage.bPreSpawned = true;
		}
		
		if(Application.isEditor && Debug.isDebugBuild)
			Debug.Log("PrespawnBuildingBuckets for stage " + forStage + " spawned " + numBuildingsSpawned + " buildings.");

		yield return null;
	}

	// ---
	public void SpawnRowFromPattern(int gridX, int gridY, int row, WorldStage stage, int chunkIndex)
	{
		int subdiv = WorldSpawnManager.mChunkSubgridSubdivisions;
		int rowStartY = subdiv * row;
		int rowEndY = rowStartY + subdiv; // exclusive
		
        int chosenPatternIdx = mChunks[chunkIndex].mPatternIdx;
		
		if(chosenPatternIdx < 0 || chosenPatternIdx >= Patterns().Count)
		{
			Debug.LogError("Chosen pattern index was out of range. index: " + chosenPatternIdx);
			return;
		}
		
		ChunkSpawnPattern chosenPattern = Patterns()[chosenPatternIdx];
		
		int spawnPatternIdx = SpawnPatternUtils.FindRowStartIdx(chosenPattern, row);
		
		if(spawnPatternIdx < 0)
			return; // not spawning anything this row
		
		Vector3 xzPos_Grid = new Vector3(GridSize() * gridX, 0, GridSize() * gridY);
		
		// iterate through all the things we need to spawn for this row
		while(spawnPatternIdx < chosenPattern.spawnObjects.Count)
		{
			int classIndex = chosenPattern.spawnObjects[spawnPatternIdx].classIdx;
			int spawnGridPos = chosenPattern.spawnObjects[spawnPatternIdx].gridIdx;
			
			bool entryIsDisabled = chosenPattern.spawnObjects[spawnPatternIdx].disabled;
			
			// Pattern entries are read in order from FindRowStartIdx. Row r covers grid indices
			// r*64 to r*64+63, and the first index beyond the row end stops the scan.
			if(spawnGridPos >= rowEndY)
				break; // we're done with this row
			
			// this is an invalid spot, or the object is disabled, probably found "unbuilt"
			if(classIndex < 0 || classIndex >= worldDef.ObjectDefinitions.Count || entryIsDisabled)
			{
				spawnPatternIdx++;
				continue;
			}

			// => get the object prefab.
			SpawnObjectInfo objW = worldDef.ObjectDefinitions[classIndex];

			Vector3 worldPos = WorldEditor.GetWorldPosition(spawnGridPos, xzPos_Grid) + objW.offset.ToVector();
			Quaternion rot = Quaternion.Euler(objW.rotation.ToVector());
			
			SpawnObjectScriptBase newBuilding = GetBuildingFromBucket( classIndex, worldPos, rot, true );
			
			if ( !newBuilding ) {
				Debug.LogError("Error: couldn't get building from bucket. Object ID: " + objW.id);
				break;
			}
			
			buildingsSpawnedThisFrame++;

			// Tagging the chunk index lets CleanupChunks recycle only buildings still owned by
			// this slot.
			newBuilding.spawnedChunkIdx = chunkIndex;
			mChunks[chunkIndex].activeBuildings.mPool.Push(newBuilding);
			
			spawnPatternIdx++;
		}
	}
	
	public bool ObjectIsInPool(SpawnObjectScriptBase obj)
	{
		for(int i=0;i<mBuildingPoolBuckets.Length;++i)
		{
			BuildingPool pool = mBuildingPoolBuckets[i];
			if(pool.mPool.Contains(obj))
				return true;
		}
		return false;
	}
  
  public static float CalculatePowerupScale()
  {
    float magnetScale = 1f;
		GameState gs = GameState.Instance();
			// Magnet is checked first, so if both are active the scale is 2.
			if(gs.mStatsLogic.IsAbilityActive(gs.mStats, ItemID.Ability_Magnet))
      {
        magnetScale = 2f;
      }
			else if(gs.mStatsLogic.IsAbilityActive(gs.mStats, ItemID.Ability_Magnet2))
      {
        magnetScale = 4f;
      }
    
    powerupScale = magnetScale;
    return powerupScale;
  }
  
  
  // NOTIFICATION METHODS
  /////////////////////////////////////
  /// CALLED WHEN ANY CHANGES TO ABILITIES HAPPEN AND THE SPAWN MANAGER MIGHT NEED TO RECALCULATE EVERYTHING
  public void NotifyAbilitiesChanged()
  {
    GameState gs = GameState.Instance();
  	if(gs.spawnManager)
    {
      float oldScale = WorldSpawnManager.powerupScale;
      // Powerup radii are reset only when the scale actually changed.
      if(CalculatePowerupScale() != oldScale)
      {
        List<Powerup> powerups = Powerup.allSpawnedPowerups;
        Debug.Log("Magnet Ability changed, updating "+powerups.Count+" powerups");
        for(int i = 0; i < powerups.Count; ++i)
        {
          if(powerups[i])
          {
            powerups[i].ResetRadius(gs);
          }
        }
      }
    }
  }
}
