// The craft prefab, its HUD, the music generator prefab and the progression rules' inspector values.
using UnityEngine;

public static partial class Scene
{
	static GameObject PlayerChild(GameObject parent, string name)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent.transform;
		return obj;
	}

	/// <summary>
	/// Builds four things and stores each on game: the HUD as a scene object, the Player prefab,
	/// the MusicGenerator prefab, and the level and unlock tables.
	/// </summary>
	static void BuildPlayerPrefab(GameState game)
	{
		// the HUD is a scene object: the craft is destroyed when a world is left, the HUD is not
		GameObject hudRoot = new GameObject("PlayerHUD");
		PlayerHUD hud = hudRoot.AddComponent<PlayerHUD>();
		hud.portalIndicatorObj = PlayerChild(hudRoot, "PortalIndicator");
		// Every HUD indicator and label starts inactive, so nothing shows until the HUD code turns
		// it on.
		hud.portalIndicatorObj.SetActive(false);
		hud.messageLabel = PlayerChild(hudRoot, "PlayerMessage").AddComponent<UILabel>();
		hud.multiplierLabel = PlayerChild(hudRoot, "Multiplier").AddComponent<UILabel>();
		hud.regionLabel = PlayerChild(hudRoot, "Region").AddComponent<UILabel>();
		hud.messageLabel.gameObject.SetActive(false);
		hud.multiplierLabel.gameObject.SetActive(false);
		hud.regionLabel.gameObject.SetActive(false);

		GameObject craft = GameObject.CreatePrefab("Player");
		Player player = craft.AddComponent<Player>();
		BoxCollider box = craft.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4, 2, 12);	// 12 along the flight: no building is skipped between frames
		// The prefab keeps a reference to the scene HUD, so each craft spawned from it points at
		// the same HUD.
		player.hudObj = hud;
		player.mShipModel = PlayerChild(craft, "Ship").transform;
		player.mShieldObj = PlayerChild(craft, "Shield");
		player.mMagnetEffect = PlayerChild(craft, "MagnetFX").AddComponent<ParticleSystem>();

		GameObject trail = PlayerChild(craft, "Trail");
		Mesh trailMesh = new Mesh();
		// The four vertices outline a strip 2 units wide running from the craft's origin to 10
		// units behind it (z from 0 to -10).
		trailMesh.vertices = new Vector3[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(-1, 0, -10), new Vector3(1, 0, -10) };
		trail.AddComponent<MeshFilter>().sharedMesh = trailMesh;
		TrailTwist twist = trail.AddComponent<TrailTwist>();
		// The trail object itself is the only twisted object, and the craft transform is its root.
		twist.twistObjects = new GameObject[] { trail };
		twist.rootTransform = craft.transform;
		player.mTrailTwist = twist;

		player.mTriLevelupSound = new AudioClip();
		game.mPlayerPrefab = player;

		GameObject music = GameObject.CreatePrefab("MusicGenerator");
		music.AddComponent<AudioSource>();
		MusicGenerator generator = music.AddComponent<MusicGenerator>();
		generator.mMenuMusic = new AudioClip();
		generator.mRoundMusic = new AudioClip();
		generator.mGameOverMusic = new AudioClip();
		game.mMusicGeneratorPrefab = generator;

		PlayerStats stats = new PlayerStats();
		// There are 24 thresholds of 100 + 50 * i: index 0 needs 100, index 1 needs 150, and index
		// 23 needs 100 + 50 * 23 = 1250.
		stats.mXpPerLevel = new int[24];
		for (int i = 0; i < stats.mXpPerLevel.Length; i++)
		{
			stats.mXpPerLevel[i] = 100 + 50 * i;
		}
		// mUnlockItems and mUnlockLevels both have 14 entries and line up by index. Pickup_Jump
		// goes with 2, Ability_Magnet with 5, Feature_LabyrinthMode with 10 and
		// StartingMultiplier5 with 21. The levels rise in order.
		stats.mUnlockItems = new ItemID[] { ItemID.Pickup_Jump, ItemID.Pickup_SpeedBoost, ItemID.Feature_UserWorldPortals, ItemID.Ability_Magnet,
			ItemID.Pickup_Shield, ItemID.Pickup_RegionWarp, ItemID.Feature_ApocalypseMode, ItemID.StartingMultiplier1, ItemID.Feature_LabyrinthMode,
			ItemID.StartingMultiplier2, ItemID.Ability_Magnet2, ItemID.StartingMultiplier3, ItemID.StartingMultiplier4, ItemID.StartingMultiplier5 };
		stats.mUnlockLevels = new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 15, 18, 21 };
		game.mStatsLogic = stats;
	}
}
