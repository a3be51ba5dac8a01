// Builds what the game's scene and prefabs would hold: objects, components and inspector values (placeholder art).
using UnityEngine;

public static partial class Scene
{
	/// <summary>
	/// game is assigned inside the callback passed to EngineLoop.LoadScene, so the returned value
	/// is non-null only if that callback has run by the time LoadScene returns.
	/// </summary>
	public static GameState Build()
	{
		GameState game = null;
		EngineLoop.LoadScene(() =>
		{
			GameObject objroot = new GameObject("objroot");
			GameObject gameObj = new GameObject("GameState");
			gameObj.transform.parent = objroot.transform;
			game = gameObj.AddComponent<GameState>();
			game.mMinSunAngle = 60.0f;
			game.mMaxSunAngle = 90.0f;
			game.mAudio_GameOver = new AudioClip();

			GameObject cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<AudioSource>();
			cam.AddComponent<FastBloom>();
			cam.transform.position = new Vector3(-6, 3, 0);
			game.primaryCamera = cam;
			// CameraStart is a separate, unparented object copied from the camera's start
			// position. It stays at (-6, 3, 0) when the main camera later moves.
			GameObject camStart = new GameObject("CameraStart");
			camStart.transform.position = cam.transform.position;
			game.cameraStartTransform = camStart.transform;
			game.mPlayerStartPoint = new GameObject("PlayerStart").transform;

			// The sunlight object is tagged "sunlight" in lower case, unlike the camera's
			// "MainCamera" tag.
			GameObject light = new GameObject("Sunlight");
			light.tag = "sunlight";
			light.AddComponent<Light>().color = Color.white;
			new GameObject("Horizon").AddComponent<MeshRenderer>().material = new Material();
			new GameObject("SunsetGlow").AddComponent<MeshRenderer>().material = new Material();
			new GameObject("HorizonObjRoot");
			new GameObject("introbuilding");
			RenderSettings.skybox = new Material();
			game.introTitleText = new GameObject("IntroTitle").AddComponent<TextMesh>();
			game.mHorizonObject = new GameObject("HorizonObject");
			game.mGroundObject = new GameObject("Ground");

			// SunPivot is a prefab, not a scene object. Its Sun child sits 1000 units up in
			// pivot-local space, so rotating the pivot swings the sun round it.
			GameObject pivot = GameObject.CreatePrefab("SunPivot");
			SunPivot sunPivot = pivot.AddComponent<SunPivot>();
			GameObject sun = new GameObject("Sun");
			sun.transform.parent = pivot.transform;
			sun.transform.localPosition = new Vector3(0, 1000, 0);
			sun.AddComponent<LineRenderer>();
			sunPivot.mSun = sun;
			game.SunPivotPrefab = sunPivot;
			game.GoogleAnalyticsObjPrefab = GameObject.CreatePrefab("GoogleAnalytics");

			// The template root is an empty prefab here; BuildTemplates adds the building, tower,
			// spawner and portal templates under it.
			GameObject templates = GameObject.CreatePrefab("SpawnTemplates");
			game.spawnTemplateObjRoot = templates.transform;

			GameObject nguiCamera = new GameObject("NGUICamera");
			nguiCamera.AddComponent<Camera>();
			nguiCamera.AddComponent<AudioListener>();
			nguiCamera.AddComponent<UICamera>();

			// These three calls fill in the UI, the spawn templates and the craft, music and
			// progression data, storing each result on game.
			BuildUI(nguiCamera, game);
			BuildTemplates(templates.transform, game);
			BuildPlayerPrefab(game);
		});
		return game;
	}
}
