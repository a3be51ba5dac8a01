using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class SpawnObjectSerializedInfo
{

}

// attatch this to spawn object prefab and implement Get/SetPrimitiveData if using serialization for object state...
public class SpawnObjectScriptBase : MonoBehaviour {
	
	public Renderer[] childRenderers;	// used in recycling (new)
	public Collider[] childColliders;	// this is new and will be used for recylcing
	public Transform myTransform;
	public bool noWhizBySound;	// no whizby sound for this gameobject, e.g. pickups
	public float radius;   
	public bool bIsDynamic;
	
	[System.NonSerialized]
	public bool recycleSelfWhenParentRecycled; // used for multistate props like gaps in metal floor
	[System.NonSerialized]
	public MovementManager.MovementInstance moveInstanceParms;

	// used for some definitions that contain multiple movable parts
	public SpawnObjectScriptBase[] childSpawnables;
	
	public float complexity;	// used to calculate difficulty multipliers
	public bool bCombineChildren;	// objects with special movement requirements can be combined

	public bool noEarlyCull;  // never cull this object

	public bool recycled;	// Used to know if this is inside the pool
	
	[System.NonSerialized]
	public int spawnedChunkIdx = -1;
	public int classIdx = -1;

	// List of recyle notification
	public List<SpawnObjectScriptBase> notifyOnRecycleList;

	public virtual SpawnObjectSerializedInfo GetPrimitiveData() { return null; } // return type that contains saveable game state data
	public virtual bool IsDynamic() { return false; }
	public virtual void OnSpawnedInWorld() { 
		for (int i = 0; i < childSpawnables.Length; ++i) {
			if (childSpawnables[i]) {
				childSpawnables[i].OnSpawnedInWorld();
			}
		}
	}
	public virtual void SetPrimitiveData(SpawnObjectSerializedInfo info) { } // restore object state from a data packet
	public virtual void DataChanged() { } // fire when changed via editor
	public virtual bool DrawGUI() { return false; }

	public virtual void SetupSpawnTemplate () { }	// fires once, per template, after prefab is loaded
	
	// these get called when the object is respawned
	public virtual void SetupSpawnable() {

		// Caches transform and child components only once, on the first setup, so children added
		// after that are not included.
		if( !myTransform ) 
		{
			myTransform = transform;
			
			childRenderers = gameObject.GetComponentsInChildren<Renderer>();
			childColliders = gameObject.GetComponentsInChildren<Collider>();
		}
	}
	// these get called when un-recycling the template
	public virtual void SetupTemplate_WorldLoaded() { }

	public void SetSpawnableActive_Collision( bool active )
	{
		// Throws if SetupSpawnable has not filled childColliders yet.
		for( int i = 0, n = childColliders.Length; i < n; i++ )
		{
			childColliders[i].enabled = active;
		}
	}

	public void SetSpawnableActive_Renderers( bool active )
	{
		if( childRenderers == null )
		{
			Debug.LogError("No child renderers array for: " + gameObject.name );
			return;
		}

		for( int i = 0, n = childRenderers.Length; i < n; i++ )
		{
			if( childRenderers[i] )
				childRenderers[i].enabled = active;
		}
	}
	
	public virtual void SetSpawnableActive( bool active )
	{
		// Enable order: the object before its colliders; disable order: colliders before the
		// object.
		if( active )
		{
			gameObject.SetActive( true );
			SetSpawnableActive_Collision( true );
		}
		else
		{
			SetSpawnableActive_Collision( false );
			gameObject.SetActive( false );
		}
	}
	
	public void BroadcastRecycledIntoPool()
	{
		// Children are recycled before this object.
		for (int i = 0; i < childSpawnables.Length; ++i) {
			if (childSpawnables[i]) {
				childSpawnables[i].BroadcastRecycledIntoPool();
			}
		}
		RecycledIntoPool();
	}

	public virtual void RecycledIntoPool()
	{
		StopAllCoroutines();
		moveInstanceParms = null;

		// recycle any objects that were notify on recycle (fixes issue of shutting off exhaust in the mortar)
		if (notifyOnRecycleList != null) {
			for (int i = 0; i < notifyOnRecycleList.Count; ++i) {
				if (notifyOnRecycleList[i] != null) {
					notifyOnRecycleList[i].NotifyParentWasRecycled();
				}
			}
			// Cleared so a pooled object does not notify last life's listeners again.
			notifyOnRecycleList.Clear();
		}
	}

	// notifications when recycled
	public void NotifyParentWasRecycled() {
		// Skipped when already pooled or when no class index was ever assigned, which keeps an
		// object from going into the bucket twice.
		if (recycleSelfWhenParentRecycled && !recycled && classIdx != -1) {
			GameState.Instance().spawnManager.RecycleBuildingIntoBucket( this, classIdx, true );
		}
	}
	public void AddNotifyOnRecycle(SpawnObjectScriptBase obj) {
		if (notifyOnRecycleList == null) {
			notifyOnRecycleList = new List<SpawnObjectScriptBase>(5);
		}
		notifyOnRecycleList.Add(obj);
	}
}
