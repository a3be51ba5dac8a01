// The world part of the scene: spawn templates the world files name by id, powerup and cloud prefabs, the spawn manager and editor prefabs.
using UnityEngine;

public static partial class Scene
{
	/// <summary>
	/// Fills the template root with building and tower templates, a powerup spawner and the portal.
	/// It then builds the spawn manager prefab with its powerup table, cloud and whoosh prefabs,
	/// and finally the editor prefab.
	/// </summary>
	static void BuildTemplates(Transform templateRoot, GameState game)
	{
		// "building" and "tower" get identical templates; only their ids differ.
		Building(templateRoot, "building");
		Building(templateRoot, "tower");
		Spawnable<Powerup_RandomSpawner>(templateRoot, "powerup_spawner", 0).noWhizBySound = true;

		UserWorldPortal portal = Spawnable<UserWorldPortal>(templateRoot, "portal", 0);
		portal.noWhizBySound = true;
		// The portal has spawnChance 0.5, must be at least 4000 units from another portal, and has
		// mMinStage 1.
		portal.spawnChance = 0.5f;
		portal.minDistanceBetweenPortals = 4000.0f;
		portal.mMinStage = 1;
		// The portal's trigger is a sphere of radius 30. It is paired with a kinematic Rigidbody,
		// which Unity needs for trigger events and which keeps physics from moving the portal.
		SphereCollider trigger = portal.gameObject.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 30.0f;
		portal.portalCollider = trigger;
		portal.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		// PortalCore is nested under PortalObject, and both sit at their parent's local origin.
		portal.portalObject = Child(portal.transform, "PortalObject");
		portal.portalCore = Child(portal.portalObject.transform, "PortalCore");

		WorldSpawnManager sm = GameObject.CreatePrefab("WorldSpawnManager").AddComponent<WorldSpawnManager>();
		sm.mBuildingSpawnDistance = 2500.0f;
		sm.mDefaultStageTime = 20.0f;
		// at least 3 empty blocks between regions, so the next region's pools fill before its chunks spawn
		sm.mDefaultTimeBetweenStages = 10.0f;
		// Each row gives type, frequency, min stage, min distance between and required unlock.
		// Coins have frequency 6.0, six times Boost's 1.0, while Shield, RegionWarp and Pain need
		// stages 1, 1 and 3.
		sm.mPowerupPrefabs = new PowerupPrefabInfo[]
		{
			PowerupInfo(Powerup.PowerupType.PT_Coin, 6.0f, 0, 0.0f, ItemID.Undefined),
			PowerupInfo(Powerup.PowerupType.PT_Boost, 1.0f, 0, 2000.0f, ItemID.Pickup_SpeedBoost),
			PowerupInfo(Powerup.PowerupType.PT_Jump, 1.0f, 0, 3000.0f, ItemID.Pickup_Jump),
			PowerupInfo(Powerup.PowerupType.PT_Shield, 0.5f, 1, 5000.0f, ItemID.Pickup_Shield),
			PowerupInfo(Powerup.PowerupType.PT_RegionWarp, 0.3f, 1, 10000.0f, ItemID.Pickup_RegionWarp),
			PowerupInfo(Powerup.PowerupType.PT_Pain, 0.3f, 3, 3000.0f, ItemID.Undefined),
		};

		// The cloud is a prefab root, since its parent is null, and it sits on LAYER_CLOUDS, not
		// under the template root.
		Cloud cloud = Spawnable<Cloud>(null, "Cloud", GameState.LAYER_CLOUDS);
		cloud.gameObject.AddComponent<BoxCollider>().size = new Vector3(100.0f, 10.0f, 100.0f);
		cloud.gameObject.AddComponent<MeshRenderer>().material = new Material();
		cloud.gameObject.AddComponent<PlaneShadow>();
		sm.mCloudPrefabs = new GameObject[] { cloud.gameObject };
		sm.mCloudBlendInMat = new Material();
		sm.mCloudMaterial = new Material();

		GameObject whoosh = GameObject.CreatePrefab("Whoosh");
		whoosh.AddComponent<AudioSource>();
		sm.mWhooshSoundPrefabObj = whoosh;
		game.mSpawnManagerPrefab = sm;

		game.editorPrefab = GameObject.CreatePrefab("WorldEditor").AddComponent<WorldEditor>();
	}

	// a prefab root (parent null) or a template under parent, named as the world files' object id
	static T Spawnable<T>(Transform parent, string name, int layer) where T : SpawnObjectScriptBase
	{
		// A null parent tests false, so it takes the CreatePrefab branch. A template is made as a
		// plain object and then parented.
		GameObject go = parent ? new GameObject(name) : GameObject.CreatePrefab(name);
		if (parent)
			go.transform.parent = parent;
		go.layer = layer;
		T s = go.AddComponent<T>();
		// childSpawnables is set to an empty array, so it is never null on these objects.
		s.childSpawnables = new SpawnObjectScriptBase[0];
		return s;
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	// a unit box on the buildings layer; the world file's scale sizes it
	static void Building(Transform templateRoot, string id)
	{
		// Buildings carry a kinematic Rigidbody with a default-size BoxCollider, on
		// LAYER_BUILDINGS.
		SpawnObjectScriptBase b = Spawnable<SpawnObjectScriptBase>(templateRoot, id, GameState.LAYER_BUILDINGS);
		b.gameObject.AddComponent<BoxCollider>();
		b.gameObject.AddComponent<Rigidbody>().isKinematic = true;
	}

	static PowerupPrefabInfo PowerupInfo(Powerup.PowerupType type, float frequency, int minStage, float minDistance, ItemID unlock)
	{
		// Prefab names come from the enum value, e.g. "Powerup_PT_Coin".
		Powerup p = Spawnable<Powerup>(null, "Powerup_" + type, 0);
		p.mType = type;
		p.noWhizBySound = true;
		p.mPickupSound = new AudioClip();
		SphereCollider c = p.gameObject.AddComponent<SphereCollider>();
		c.isTrigger = true;
		// The trigger radius is read from the new component's defaultCollisionRadius right after
		// AddComponent, so it takes that field's initial value.
		c.radius = p.defaultCollisionRadius;
		PowerupPrefabInfo info = new PowerupPrefabInfo();
		info.Prefab = p.gameObject;
		info.mFrequency = frequency;
		info.mMinStage = minStage;
		info.mMinDistanceBetween = minDistance;
		info.mRequiredItemUnlock = unlock;
		return info;
	}
}
