/*
 * Pooled spawn object that decides on each spawn whether to show a portal and sends the player
 * into the portal world on touch. A static last-spawn distance, shared by every instance and
 * cleared by ResetRound, spaces portals along the run.
 */
using UnityEngine;


public class UserWorldPortal : SpawnObjectScriptBase {
    
    public GameObject portalObject;
	public GameObject portalCore;
    public float spawnChance;
    public float minDistanceBetweenPortals;
    public int mMinStage;
	public Collider portalCollider;
	
	private static float lastSpawnDistance = 0;
    
    public override bool IsDynamic() {
        return true;
    }
    
    public static void ResetRound() {
        UserWorldPortal.lastSpawnDistance = 0;
    }
    
    private bool ShouldSpawnPortal(GameState game) {
        // Without a full game state, or while editing, the portal is always shown.
        if (!game || !game.mPlayer || !game.SpawnManager() || game.editor) {
            Debug.Log("SPawning portal because of special circumstances.");
            return true;
        }
        
        if (game.inPortalWorld) {
            return false;
        }
        
        if (game.roundStats.enteredPortal) {
            return false;
        }
        
        // Otherwise a portal is refused before mMinStage or within minDistanceBetweenPortals of
        // the last one; only then is spawnChance rolled, so 0.25 passes about one eligible spawn
        // in four.
        if (game.SpawnManager().CurrentStage() < mMinStage) {
            return false;
        }
        
        if (game.mPlayer.Distance() - UserWorldPortal.lastSpawnDistance < minDistanceBetweenPortals) {
            return false;
        }
        
        return GameRandom.Range(0.0f, 1.0f) <= spawnChance;
    }
    
    public override void OnSpawnedInWorld() {
		GameState game = GameState.Instance();

		bool spawnPortal = ShouldSpawnPortal(game);
		bool portalUnlocked = !game || game.editor || game.mStatsLogic.IsItemUnlocked(game.mStats, ItemID.Feature_UserWorldPortals);
		if (Debug.isDebugBuild) {
			Debug.Log("Spawn portal decision: " + spawnPortal, gameObject);
		}
		
        portalObject.SetActive(spawnPortal);
		// A portal whose feature is locked stays visible but has no collider or core, so it can't
		// be entered.
		portalCollider.enabled = spawnPortal && portalUnlocked;
		portalCore.SetActive(spawnPortal && portalUnlocked);
		
		if (spawnPortal && game && game.mPlayer) {
			// Only shown portals move the spacing mark.
			UserWorldPortal.lastSpawnDistance = GameState.Instance().mPlayer.Distance();
		}
		
        base.OnSpawnedInWorld();
    }
	
	public override void RecycledIntoPool() {
		base.RecycledIntoPool();
		portalObject.SetActive(false);
	}
    
    void OnTriggerEnter(Collider other) {
        if(other == GameState.Instance().mPlayer.collider) {
            GameState.Instance().mPlayer.NotifyEnteringPortal();
            GameState.Instance().EnterPortalWorld();
        }
    }
}
