/*
 * Pickups that the player collects by touching them, after which each one goes back to the pool
 * that created it. A trigger contact from the player's collider is checked for buildings in the
 * way and for whether the player can grab this type. A valid contact notifies the player, starts a
 * pooled effect and recycles the object. Instances come either from the spawn manager's class
 * buckets (classIdx set) or from a random spawner that registers itself through SetOwnerSpawner,
 * and DoDeath picks the return path from that state. The collider radius is scaled by a global
 * factor once the world loads, and each instance adds itself to a shared static list in Awake.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class Powerup : SpawnObjectScriptBase
{
	public enum PowerupType
	{
		PT_Boost,
		PT_Jump,
		PT_Coin,
		PT_Pain,
		PT_RegionWarp,
		PT_Shield
	};
	
	public PowerupType mType = PowerupType.PT_Boost;
	public AudioClip mPickupSound;

	public ParticleSystem mHitEffect = null;
	
	public bool setRadius = false;
	public static WorldSpawnManager spawnManager;

    //not serialized, should be set by spawnmanager
    [System.NonSerialized]
    public Powerup_RandomSpawner mySpawner;

    /// <summary>
    /// Entries stay until ResetAllPowerupsList clears the whole list; recycling an instance does
    /// not remove it.
    /// </summary>
    static public List<Powerup> allSpawnedPowerups = new List<Powerup>(1000);
    /// <summary>
    /// Slot in the random spawner's prefab list, which DoDeath uses to return this object to the
    /// right queue; it is -1 while no spawner owns the object.
    /// </summary>
    [System.NonSerialized]
    int mySpawnerPrefabIndex = -1; //index within spawner's prefabList
    //count on the spawner to tell me it's me if it thinks so

   
    bool hit = false;

    /// <summary>
    /// Base radius before scaling; for example, a powerupScale of 1.5 gives a collider radius of
    /// 30.
    /// </summary>
    public float defaultCollisionRadius = 20f;

    public override bool IsDynamic() { return true; }
	/// <summary>
	/// Region warp pickups keep their authored collider size. Otherwise a capsule collider takes
	/// precedence over a sphere, and with neither only the flag changes. The flag is set in every
	/// case, so SetupTemplate_WorldLoaded can warn on a second call.
	/// </summary>
	public void ResetRadius(GameState game) {
        float powerupScale = WorldSpawnManager.powerupScale;
        float newRadius = powerupScale * defaultCollisionRadius;
        if (mType != PowerupType.PT_RegionWarp)
        {
            CapsuleCollider c = gameObject.GetComponent<CapsuleCollider>();
            if (c)
            {
                if (c.radius != newRadius)
                {
                    c.radius = newRadius;
                }

            }
            else
            {
                SphereCollider s = gameObject.GetComponent<SphereCollider>();
                if (s && s.radius != newRadius)
                {
                    s.radius = newRadius;
                }
            }
        }

        setRadius = true;
	}
	
	public override void SetupTemplate_WorldLoaded() {
        base.SetupTemplate_WorldLoaded();
		
		// Outside play mode, or before a game state exists, the collider keeps its prefab size and
		// the flag stays clear.
		if(GameState.Instance() == null || !Application.isPlaying)
			return;
		
		if(this.setRadius == true) {
			// we have been initialized a second time?
			Debug.LogWarning("Double set radius!", gameObject);
		}
				
		GameState game = GameState.Instance();
        // In the game's editor mode the collider also keeps its prefab radius.
        if (game && !game.editor)
        {
            ResetRadius(game);
        }
	}

	public override void OnSpawnedInWorld()
	{
        if (Debug.isDebugBuild)
        {
            if (classIdx == -1)
            {
                Debug.LogWarning("Powerup spawned without a spawnable class index...");
            }
        }

        // Clearing hit re-arms the trigger for a pooled instance that was already collected once.
        hit = false;
        base.OnSpawnedInWorld();

        //no collision init stuff to do here
	}

    private void OnTriggerEnter(Collider other)
    {
        Player player = GameState.Instance().mPlayer;
        PlayerStats statsLogic = GameState.Instance().mStatsLogic;
        PlayerCurrentStats stats = GameState.Instance().mStats;

        // The hit flag makes a pickup count only once, even if several trigger events arrive. If a
        // building blocks the line below, hit stays set, so this instance cannot be collected
        // until OnSpawnedInWorld or SetOwnerSpawner clears it.
        if (other == player.collider && !hit)
        {
            hit = true;

            //ray trace dead by buildings
            Vector3 origin = this.collider.bounds.center;
            Vector3 end = other.bounds.center;

            Vector3 ray = end - origin;

            RaycastHit rayHit;
            // Casts from the pickup's centre toward the player's centre against the buildings
            // layer only; any hit in between cancels the pickup.
            if (!UnityEngine.Physics.Raycast(origin, ray.normalized, out rayHit, ray.magnitude, 1 << GameState.LAYER_BUILDINGS))
            {
                // When the player cannot grab this type, nothing happens and the pickup stays in
                // the world.
                bool canGrab = player.CanGrabPowerup(mType);
                if (canGrab)
                {//Needed to grab it, but ignore it until we can
                    if (statsLogic.IsAbilityActive(stats, ItemID.Ability_Magnet) || statsLogic.IsAbilityActive(stats, ItemID.Ability_Magnet2))
                    {
                        player.TriggerMagnetEffect();
                    }

                    DoTouchPlayer(player);
                }
            }
        }
    }

    /// <summary>
    /// The effect is placed 50 units along x from the pickup and handed to RecyclePowerupFX right
    /// after Play. DoDeath runs last.
    /// </summary>
    void DoTouchPlayer(Player player)
    {
        player.NotifyTouchedPowerup(mType, mPickupSound);

        if (mHitEffect)
        {
            ParticleSystem effect = GameState.Instance().spawnManager.GetPowerupFX(mType, gameObject);
            
            if (effect)
            {
                Vector3 offset = new Vector3(50.0f, 00.0f, 0.0f);
     
                effect.gameObject.transform.position = transform.position + offset;
                effect.gameObject.SetActive(true);
                effect.time = 0;
                effect.Play();
               
                GameState.Instance().spawnManager.RecyclePowerupFX(this.gameObject, effect, mType);
            }
        }

        //remove powerup
        DoDeath();

    }

    public void SetOwnerSpawner(Powerup_RandomSpawner spawner, int prefabIdx)
    {
        hit = false;
        mySpawner = spawner;
        mySpawnerPrefabIndex = prefabIdx;
    }

    /// <summary>
    /// spawnedChunkIdx is reset to -1 before any path is taken. classIdx &gt;= 0 means the spawn
    /// manager owns the object, and the recycled check keeps it from being bucketed twice.
    /// Otherwise a spawner owner gets the object back by its stored prefab index. With neither
    /// owner, the object is left as it is and only a debug editor build logs it.
    /// </summary>
    void DoDeath()
    {
        spawnedChunkIdx = -1;

        if (classIdx >= 0)
        { //spawned in via spawn manager 
            if (!recycled)
            { //apparently you can call spawnmanager.RecycleBuildingIntoBucket without calling SetspawnableActive 
                spawnManager.RecycleBuildingIntoBucket(this, classIdx, true, false);
            }
        }
        else if (mySpawner)
        { //this instance was spawned by a random spawner
            Powerup_RandomSpawner.RecyclePowerup(mySpawnerPrefabIndex, this.gameObject);
        }
        else
        {
            if (Debug.isDebugBuild && Application.isEditor)
            {
                string parentName = String.Empty;
                if (gameObject.transform.parent)
                {
                    parentName = gameObject.transform.parent.gameObject.name;
                }

                Debug.LogWarning("Couldn't recycle powerup: " + gameObject.name + " parent name: " + parentName + " Type: " + this.mType + " Spawner prefab index: " + mySpawnerPrefabIndex + "classIdx: " + this.classIdx);
            }
        }
    }

    /// <summary>
    /// Disables the collider so OnTriggerEnter cannot fire during the pull, then eases toward a
    /// point 10 units along x from the player plus 0.05 of their desired velocity, keeping its own
    /// height. Progress is squared, so at 0.125 s pct is 0.25. Frames with zero deltaTime do not
    /// advance. The pull ends within 5 units or after 0.25 s, and the pickup is collected only if
    /// the player can still grab this type.
    /// </summary>
    IEnumerator LerpToPlayer(Player p) { //lerp powerup to player
        collider.enabled = false;

        float time = 0.25f;
        float timeLeft = time;
        Transform t = transform;
        Transform playerT = p.transform;
        while (timeLeft > 0) {
            if (Time.deltaTime > 0f) {
                timeLeft -= Time.deltaTime;
                float pct = Mathf.Clamp((time - timeLeft) / time, 0f, 1f);
                pct *= pct;

                Vector3 targetPos = playerT.position + new Vector3(10f, 0f, 0f) + p.mDesiredVelocity * 0.05f;

                // Don't move in Y position. Only move left and right to hit player.
                targetPos.y = t.position.y;
                t.position = Vector3.Lerp(t.position, targetPos, pct);

                if ((targetPos - t.position).sqrMagnitude < 5f * 5f) {
                    break;
                }
            }

            yield return null;
        }

        if (p.CanGrabPowerup(mType)) {
            DoTouchPlayer(p);
        }
    }

    /// <summary>
    /// Empties the registry filled in Awake; instances that wake afterwards are added again.
    /// </summary>
    public static void ResetAllPowerupsList()
    {
        allSpawnedPowerups.Clear();
    }

    void Awake()
    {
        allSpawnedPowerups.Add(this);
    }
}
