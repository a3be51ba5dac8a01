/*
 * Places pickups at spawner points by weighted random choice over WorldSpawnManager's prefab
 * table, reusing instances from one static queue per prefab index. ResetRound must run first: it
 * stores the spawn manager, also for Powerup, and fills each queue to ten instances. It also
 * clears the spacing records and finds the boost prefab index. When a spawner enters the world
 * during play, GetRandomPowerup filters the prefabs through ValidatePrefabSpawnChoice, picks one
 * and records its x for spacing. It then takes an instance from the queue or creates one. The
 * pickup is tied to its spawner and returns to the queue when collected or when the spawner is
 * recycled.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class Powerup_RandomSpawner : SpawnObjectScriptBase
{
	/// <summary>
	/// Position at which ResetRound creates pool instances.
	/// </summary>
	private static Vector3 RECYCLE_LOC = new Vector3(-10000, 0, -10000);
	
	
	// System vars ///////////////////////////////
	static Dictionary<GameObject, float> mPerPowerupTypeDistanceSpawned = new Dictionary<GameObject, float>();

    [System.NonSerialized]
    public GameObject spawnedPowerup;

    [System.NonSerialized]
    int spawnedPrefabIndex;

    static WorldSpawnManager spawnManager;
    /// <summary>
    /// Sized from the prefab list at the first ResetRound and kept across rounds; index i matches
    /// spawnManager.mPowerupPrefabs[i].
    /// </summary>
    static Queue<GameObject>[] mPowerupPools;
	
	/// <summary>
	/// Time.time of the last region warp; a value of 0 turns off the 20 second limit below.
	/// </summary>
	public static float lastTimeUsedRegionWarp = 0f;

    /// <summary>
    /// Scratch list reused by every GetRandomPowerup call and reallocated in each ResetRound.
    /// </summary>
    static List<int> validPowerupIndices;

    /// <summary>
    /// Searched for only while still -1, so the first round's index is kept; it stays -1 if no
    /// prefab has PT_Boost.
    /// </summary>
    static int boostPowerupIdx = -1;

    public override bool IsDynamic() { return true; }

    public static void ResetRound(WorldSpawnManager sm)
    {
        spawnManager = sm;
        mPerPowerupTypeDistanceSpawned.Clear();
		PowerupPrefabInfo[] powerupList = spawnManager.mPowerupPrefabs;
        
        Powerup.spawnManager = sm;
		
		if (mPowerupPools == null)
			mPowerupPools = new Queue<GameObject>[powerupList.Length];
		
		// Each queue is topped up to ten but never trimmed, so instances returned during earlier
		// rounds stay pooled.
		for (int i = 0; i < mPowerupPools.Length; i++)
		{
			int poolSize = 10;
			if (mPowerupPools[i] == null)
				mPowerupPools[i] = new Queue<GameObject>(poolSize);

			Queue<GameObject> pool = mPowerupPools[i];

            //when changing poolsize, you'll need to add logic to remove extras/
            while (pool.Count < poolSize)
            {
                GameObject go = spawnManager.mPowerupPrefabs[i].Prefab;
                GameObject newPowerup = SpawnPowerup(go, Powerup_RandomSpawner.RECYCLE_LOC);
                pool.Enqueue(newPowerup);
            }
		}

        validPowerupIndices = new List<int>(powerupList.Length);

        //this relies on boost speed ability powerup always present in object set
        if (boostPowerupIdx == -1)
        {
            for (int i = 0; i < powerupList.Length; i++)
            {
                if (powerupList[i].Prefab.GetComponent<Powerup>().mType == Powerup.PowerupType.PT_Boost)
                {
                    boostPowerupIdx = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Destroys only the instances sitting in the queues; pickups out in the world are not touched.
    /// The queues stay allocated, so a later ResetRound refills them.
    /// </summary>
    public static void DestroyPools()
    {
        for (int i = 0; i < mPowerupPools.Length; i++)
        {
            Queue<GameObject> pool = mPowerupPools[i];

            while(pool.Count > 0)
            {
                GameObject go = pool.Dequeue();
                UnityEngine.Object.Destroy(go);
            }
        }
    }


    /// <summary>
    /// The pickup goes back to its queue only if it still names this spawner as owner. A pickup
    /// that was already collected had its owner cleared by RecyclePowerup, so it is not enqueued
    /// twice.
    /// </summary>
    public override void RecycledIntoPool()
    {
        base.RecycledIntoPool();
        if (spawnedPowerup)
        {
            Powerup p = spawnedPowerup.GetComponent<Powerup>();
            if (p.mySpawner == this)
            {
                RecyclePowerup(spawnedPrefabIndex, spawnedPowerup);

            }
        }
    }

    /// <summary>
    /// A pooled instance is moved and its rotation reset; an empty queue leads to a fresh instance
    /// instead.
    /// </summary>
    GameObject GetPowerup(int prefabIndex, Vector3 position)
	{
		GameObject go = null;
		if (mPowerupPools[prefabIndex].Count > 0)
		{
			go = mPowerupPools[prefabIndex].Dequeue();
			Powerup p = go.GetComponent<Powerup>();
			p.myTransform.position = position;
			p.myTransform.rotation = Quaternion.identity;
		}
		else
		{
            GameObject prefab = spawnManager.mPowerupPrefabs[prefabIndex].Prefab;
            go = SpawnPowerup(prefab, position);
		}

        return go;
	}

    /// <summary>
    /// Runs the spawnable setup and the world-loaded setup, which in play mode also scales the
    /// collider radius.
    /// </summary>
    static GameObject SpawnPowerup(GameObject prefab, Vector3 position)
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
        Powerup p = go.GetComponent<Powerup>();
        go.GetComponent<Powerup>().SetupSpawnable();
        p.SetupTemplate_WorldLoaded();

        return go;
    }

    /// <summary>
    /// Stops coroutines such as LerpToPlayer and deactivates the pickup. It clears the owner so
    /// RecycledIntoPool will not queue it again, and tags it before queueing.
    /// </summary>
    public static void RecyclePowerup(int prefabIndex, GameObject powerup)
    {
        Powerup p = powerup.GetComponent<Powerup>();
        p.StopAllCoroutines();
        p.SetSpawnableActive(false);
        p.SetOwnerSpawner(null, -1);
        p.gameObject.tag = WorldSpawnManager.TAG_RECYCLED_POWERUP;
        mPowerupPools[prefabIndex].Enqueue(powerup);
    }

    public override void OnSpawnedInWorld()
    {
        // Spawns nothing unless in play mode, after ResetRound has supplied a spawn manager, with
        // the world fully loaded and the state GS_Playing.
        if (!Application.isPlaying)
            return;
        
        if (!spawnManager)
            return;
        
        GameState game = GameState.Instance();
        WorldDefinition curWorld = game.worldDef;
        if (curWorld == null || !curWorld.fullyLoaded)
            return;

        if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
            return;


        int stageNum = 0;
        WorldSpawnManager sm = GameState.Instance().SpawnManager();
        if (sm)
        {
            stageNum = sm.CurrentStage();
        }

        int prefabIndex;
        // The spawner's x position acts as the distance value for spacing checks.
        spawnedPowerup = this.GetRandomPowerup(stageNum, out prefabIndex, transform.position.x, transform.position);
        
        if (spawnedPowerup)
        {
            spawnedPowerup.transform.rotation = Quaternion.identity;
            Powerup p = spawnedPowerup.GetComponent<Powerup>();
            p.SetOwnerSpawner(this, prefabIndex);
            p.gameObject.tag = "spawned_powerups";
        }
        else
        {
            Debug.LogError("Couldn't spawn random powerup");
        }

        base.OnSpawnedInWorld();
    }

    static void InitPowerupFrequencies()
    {
    }
	
    /// <summary>
    /// Rejects a boost prefab below 15% rotation progress. A region warp is rejected with under 3
    /// stage grid remaining, under 2 progressed, or within 20 s of the last warp. A missing
    /// required unlock also rejects a prefab. So does a non-coin prefab placed last at x=1000 with
    /// mMinDistanceBetween 300 when asked at 1200, since 200 &lt; 300. Otherwise the stage must
    /// fall between mMinStage and mMaxStage, with -1 meaning no upper limit.
    /// </summary>
    private bool ValidatePrefabSpawnChoice(PowerupPrefabInfo info, int stageNum, float forDistance) 
    {
        float rotationPct = GameState.Instance().GetRotationPct();
		Player player = GetPlayer();
		
		Powerup powerup = info.Prefab.GetComponent<Powerup>();

        //Ensure only one powerup of any type can exist.. with exceptions                      
        if (info.Prefab == null)
        {
            Debug.LogError("Prefab info for powerup is null");
            return false;
        }

        bool playerHasItemUnlocked = player.StatsLogic().IsItemUnlocked(player.Stats(), info.mRequiredItemUnlock);

        if ((powerup != null) && (powerup.mType == Powerup.PowerupType.PT_Boost) && rotationPct < 0.15f)
		{//don't spawn trampolines until player has made it through alot of buildings
			return false;
		}

        if (powerup != null && powerup.mType == Powerup.PowerupType.PT_RegionWarp)
        {//try and rate limit this
			
			WorldSpawnManager spawnManager = GameState.Instance().spawnManager;
			
			if (spawnManager.GetStageGridRemaining() < 3  //don't have enough level remaining to warp, but warp isn't active yet
				|| spawnManager.GetStageGridProgress() < 2)
			{//no warping until we've gotten a ways into a region
				return false;
			}
		
            if (lastTimeUsedRegionWarp > 0f && (Time.time - lastTimeUsedRegionWarp) < 20f ) {
                return false;
            }
        }

		
		if (player && info.mRequiredItemUnlock != ItemID.Undefined && !playerHasItemUnlocked)
		{
			return false;
		}
		
		if (player && mPerPowerupTypeDistanceSpawned.ContainsKey(info.Prefab) 
			&& powerup.mType != Powerup.PowerupType.PT_Coin
			)
		{
			float dist = forDistance - mPerPowerupTypeDistanceSpawned[info.Prefab];
			
			if (dist < info.mMinDistanceBetween)
				return false;		
		}
			
        return stageNum >= info.mMinStage && (info.mMaxStage == -1 || stageNum <= info.mMaxStage);
    }


    static Player GetPlayer()
    {
        return GameState.Instance().mPlayer;
    }
	
    /// <summary>
    /// Above 80% rotation with the speed boost unlocked, a 25% roll forces the boost prefab and
    /// skips validation. Otherwise each valid entry is rolled against frequency/total, and the last
    /// one wins if reached. With frequencies 1, 1 and 2, the first gets 25%, the second 0.75*0.25 ≈
    /// 19% and the third about 56%.
    /// </summary>
    GameObject GetRandomPowerup(int stageNum, out int prefabIndex, float forDistance, Vector3 position)
    {
        prefabIndex = -1;

        float rotationPct = GameState.Instance().GetRotationPct();
        Player player = GetPlayer();
        PowerupPrefabInfo[] allPowerups = spawnManager.mPowerupPrefabs;

        validPowerupIndices.Clear();
        float totalFreq = 0f;
        int overridePrefabIndex = -1;

        //make sure we give people a speed boost if they have it unlocked so they can fly off ramps
        float flyOffRampPct = 0.8f;

        if (rotationPct > flyOffRampPct && player.StatsLogic().IsItemUnlocked(player.Stats(), ItemID.Pickup_SpeedBoost))
        {
            if (GameRandom.Range(0f, 1f) < 0.25f)
            {
                overridePrefabIndex = boostPowerupIdx;
            }
        }

        if (overridePrefabIndex == -1)
        {
            for (int i = 0; i < allPowerups.Length; i++)
            {
                if (ValidatePrefabSpawnChoice(allPowerups[i], stageNum, forDistance))
                {
                    totalFreq += allPowerups[i].mFrequency;
                    validPowerupIndices.Add(i);
                }
            }
        }

        if (overridePrefabIndex != -1 || (validPowerupIndices.Count > 0 && totalFreq > 0))
        {
            if (overridePrefabIndex == -1)
            {
                for (int i = 0; i < validPowerupIndices.Count; i++)
                {
                    float pct = allPowerups[validPowerupIndices[i]].mFrequency / totalFreq;

                    if (i == (validPowerupIndices.Count - 1) || (GameRandom.Range(0f, 1f) < pct))
                    {
                        prefabIndex = validPowerupIndices[i];
                        break;
                    }
                }
            }
            else
            {
                prefabIndex = overridePrefabIndex;
            }

            //store last time we spawned this so we can ensure space
            GameObject go = spawnManager.mPowerupPrefabs[prefabIndex].Prefab;
            // Recorded even for coins, although coins skip the spacing check.
            mPerPowerupTypeDistanceSpawned[go] = transform.position.x;

            spawnedPrefabIndex = prefabIndex;
            GameObject powerupInstance = GetPowerup(prefabIndex, position);
            
            Powerup p = powerupInstance.GetComponent<Powerup>();
            p.SetSpawnableActive(true);

            return powerupInstance;
        }
        
        // Reached when no prefab passes validation or the valid frequencies sum to zero.
        Debug.LogError("no valid powerups found :( ");
        return null;
    }
}
