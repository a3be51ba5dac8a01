// A round from the world list, pause, light and fades, craft effects; then the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest
{
	WorldSpawnManager sm { get { return game.spawnManager; } }
	Player craft { get { return game.mPlayer; } }
	Transform cam { get { return game.primaryCamera.transform; } }

	SpawnObjectScriptBase PlaceBuilding(Vector3 pos)
	{
		// Takes an instance from building bucket 0 and puts it at pos with no rotation; the tests
		// use it as an obstacle or shadow caster at a chosen spot.
		return sm.GetBuildingFromBucket(0, pos, Quaternion.identity);
	}

	[Fact]
	public void WorldListStartsARoundThatSpawnsSteersAndEndsInACrash()
	{
		// A locked world only opens a dialog: no round starts and worldDef stays null until an
		// unlocked world is picked.
		Run("wait 6", "click 0_menu_play", "wait 1", "click world_Apocalypse");
		Assert.Contains("label DialogTitle: Apocalypse - Locked", Output);
		Assert.Null(game.worldDef);
		Run("click DialogOK", "click world_Basic", "wait 2");
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
		Assert.Equal("Basic", game.worldDef.worldName);
		Assert.True(game.introTitleText.gameObject.activeSelf);
		Assert.Equal(0, sm.CurrentStage());
		// The sun's angle is kept so the test can show it advances while the round runs.
		float sun = game.sunPivot.transform.eulerAngles.z;

		// Holding this button for 1.5 s must both carry the craft past x 300 and move it sideways
		// past z 20.
		Run("hold JoystickButton11 1.5");
		Assert.True(craft.transform.position.x > 300 && craft.transform.position.z > 20);
		Assert.True(game.sunPivot.transform.eulerAngles.z > sun);
		GameObject[] buildings = GameObject.FindGameObjectsWithTag("buildings");
		// Buildings spawn ahead as the round runs, so the search retries for up to 120 engine
		// steps before requiring at least one.
		for (int i = 0; i < 120 && buildings.Length == 0; i++, EngineLoop.Step())
			buildings = GameObject.FindGameObjectsWithTag("buildings");
		Assert.NotEmpty(buildings);
		List<ChunkSpawnPattern> patterns = sm.Patterns();
		foreach (GameObject b in buildings)
		{
			// each sits on an entry of its object class in a pattern for region 0 (Basic: no sequences there)
			Vector3 p = b.transform.position;
			int cls = game.worldDef.GetSpawnObjectIndex(b.name);
			float cell = SpawnPatternUtils.GetSubdivSize(), grid = SpawnPatternUtils.mGridSize;
			// Row and column come from the position's offset inside its grid chunk divided by the
			// cell size; Floor keeps the offset non-negative for negative coordinates. Example: a
			// building three cells into a chunk along x and five along z gives row 3, col 5 and
			// index 3 * 64 + 5 = 197.
			int row = (int)System.Math.Round((p.x - Mathf.Floor(p.x / grid) * grid) / cell);
			int col = (int)System.Math.Round((p.z - Mathf.Floor(p.z / grid) * grid) / cell);
			Assert.Contains(patterns, pt => pt.mMinStage == 0 && pt.spawnObjects.Any(o => o.gridIdx == row * 64 + col && o.classIdx == cls));
		}
		Assert.NotEmpty(GameObject.FindGameObjectsWithTag("spawned_powerups"));

		Vector3 c = craft.transform.position;
		// A building 40 units ahead at height 20 lies in the craft's path, so half a second later
		// the round is over with the crash epitaph.
		PlaceBuilding(new Vector3(c.x + 40, 20, c.z));
		Run("wait 0.5");
		Assert.Equal(CurrentGameState.GS_GameOver, game.mCurrentState);
		Assert.Contains("label EpitaphLabel: You crashed.", Output);
		Assert.DoesNotContain("Error:", Output);

		// an entry on the first cell of a row spawns with that row only
		ChunkSpawnPattern edge = new ChunkSpawnPattern();
		// With row * 64 + col, index 63 is the last cell of row 0 and 64 the first of row 1; the
		// test expects the call to add exactly one building.
		edge.spawnObjects.Add(new WorldObj { gridIdx = 63 });
		edge.spawnObjects.Add(new WorldObj { gridIdx = 64 });
		patterns.Add(edge);
		// mChunks is private, so reflection reads the array; chunk 0 is pointed at the new pattern
		// before SpawnRow runs.
		SpawnedChunk chunk = ((SpawnedChunk[])typeof(WorldSpawnManager).GetField("mChunks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sm))[0];
		chunk.mPatternIdx = patterns.Count - 1;
		int spawned = chunk.activeBuildings.mPool.Count;
		sm.SpawnRow(50, 0, 0, null, 0);
		Assert.Equal(spawned + 1, chunk.activeBuildings.mPool.Count);
	}

	[Fact]
	public void PauseStopsTimeAndAudioUntilPauseOrResume()
	{
		StartRound();
		// This button toggles pause; pausing sets the time scale to 0, pauses the AudioListener
		// and selects Resume for controller input.
		Run("wait 1", "press Joystick1Button7");
		Vector3 at = craft.transform.position;
		float sun = game.sunPivot.transform.eulerAngles.z;
		Assert.True(game.Paused() && Time.timeScale == 0 && AudioListener.pause);
		Assert.NotNull(GameObject.Find("PauseMenu"));
		Assert.Same(NGUIManager.Instance().gameHUD.resumeButton, UICamera.selectedObject);
		Assert.Contains("label AbilitiesLabel: Abilities: none", Output);
		// A further second while paused must leave both the craft and the sun exactly where they
		// were.
		Run("wait 1");
		Assert.Equal(at, craft.transform.position);
		Assert.Equal(sun, game.sunPivot.transform.eulerAngles.z);

		// Pressing it again restores time scale 1 and audio, and the craft and sun move on.
		Run("press Joystick1Button7", "wait 0.5");
		Assert.False(game.Paused() || AudioListener.pause || Time.timeScale != 1);
		Assert.Null(GameObject.Find("PauseMenu"));
		Assert.True(craft.transform.position.x > at.x + 20 && game.sunPivot.transform.eulerAngles.z > sun);

		// Resume is selected, so the confirm key resumes
		Run("press Joystick1Button7", "press Return");
		Assert.False(game.Paused());
		Assert.Null(GameObject.Find("PauseMenu"));
	}

	static void Near(Color want, Color got)
	{
		// Sums the absolute difference of all four channels, so the 0.01 bound is for the total,
		// not per channel; the message shows both colours.
		Assert.True(Mathf.Abs(want.r - got.r) + Mathf.Abs(want.g - got.g) + Mathf.Abs(want.b - got.b) + Mathf.Abs(want.a - got.a) < 0.01f, want + " != " + got);
	}

	// the sun pivot's own reset puts the sun at an angle and relights at once (its update runs on even frames)
	void SunAt(float angle)
	{
		if (Time.frameCount % 2 != 0)
			EngineLoop.Step();
		game.worldDef.sunBeginRotation = angle;
		game.sunPivot.ResetRound(game.worldDef);
	}

	[Fact]
	public void SunKeysShadowsAndScreenFadesLightTheRound()
	{
		StartRound();
		SunPivot sun = game.sunPivot;
		List<SkyColorMoment> keys = game.worldDef.skyColors;
		MeshRenderer sunset = GameObject.Find("SunsetGlow").GetComponent<MeshRenderer>();
		// At 35 degrees the fog is expected halfway between the first two sky keys with no sunset
		// glow; at 76 it is halfway between the second and third with the glow on.
		SunAt(35);
		Near(Color.Lerp(keys[0].mSkyColor.ToColor(), keys[1].mSkyColor.ToColor(), 0.5f), RenderSettings.fogColor);
		Assert.False(sunset.enabled);
		SunAt(76);
		Near(Color.Lerp(keys[1].mSkyColor.ToColor(), keys[2].mSkyColor.ToColor(), 0.5f), RenderSettings.fogColor);
		Assert.True(sunset.enabled);

		// a building between the camera and the sun shades the craft: half ambient, low light
		Color ambient = game.worldDef.ambientLightColorDefault.ToColor();
		// The block is set 200 units from the camera along the line to the sun, so it stands
		// between them.
		SpawnObjectScriptBase block = PlaceBuilding(cam.position + (sun.mSun.transform.position - cam.position).normalized * 200);
		Run("wait 0.05");
		Assert.True(sun.InShadow());
		// In shadow the light level is 0.01 and the ambient light is half the world's default;
		// raising the block 5000 units clears the line and restores 1.0 and the full ambient.
		Assert.Equal(0.01f, sun.mLightLevel);
		Near(ambient * 0.5f, RenderSettings.ambientLight);
		block.transform.position += Vector3.up * 5000;
		Run("wait 0.05");
		Assert.False(sun.InShadow());
		Assert.Equal(1.0f, sun.mLightLevel);
		Near(ambient, RenderSettings.ambientLight);

		// a tagged fade blends in, holds, blends out and switches its drawer off; cancelling ends one at once
		RaceTheSunHUD hud = RaceTheSunHUD.Instance();
		GameObject drawer = hud.fadeManager.gameObject;
		// In 0.2 s, hold 0.6 s, out 0.2 s, 1.0 s in all: at 0.1 s alpha is partway, at 0.4 s the
		// screen is fully white, and by 1.0 s the override is gone and the drawer is off.
		hud.DoScreenFade(Color.white, 0.2f, 0.6f, 0.2f, "flash");
		Run("wait 0.1");
		float a = sun.GetCurrentScreenColor(sun.defaultScreenFadeColor).a;
		Assert.True(drawer.activeSelf && a > 0.2f && a < 0.8f);
		Run("wait 0.3");
		Near(Color.white, sun.GetCurrentScreenColor(sun.defaultScreenFadeColor));
		Run("wait 0.6");
		Assert.Empty(sun.mLightAndColorOverrides);
		Assert.False(drawer.activeSelf);
		// A ten-second hold is still running when it is cancelled by its tag; alpha drops to 0 and
		// the drawer switches off within 0.05 s.
		hud.DoScreenFade(Color.black, 0, 10, 0, "long");
		Run("wait 0.1");
		Assert.True(drawer.activeSelf);
		hud.CancelScreenFade("long");
		Run("wait 0.05");
		Assert.Equal(0, sun.GetCurrentScreenColor(sun.defaultScreenFadeColor).a);
		Assert.False(drawer.activeSelf);

		// sunset: no light, the craft slows to a stop and the round ends
		SunAt(91);
		// At 91 degrees the light level is 0, and within three seconds the round ends with the
		// sunset epitaph.
		Assert.Equal(0.0f, sun.mLightLevel);
		Run("wait 3");
		Assert.Equal(CurrentGameState.GS_GameOver, game.mCurrentState);
		Assert.Contains("label EpitaphLabel: The sun has set.", Output);
	}

	[Fact]
	public void TrailTwistsWithTheRollAndPhotoModeWorksInPause()
	{
		StartRound();
		// The roll is held, then the game paused, so the pose stays fixed while it and photo mode
		// are checked.
		Run("hold JoystickButton9 0.5", "press Joystick1Button7");
		float roll = craft.mTrailTwist.twistValue;
		Assert.True(roll < -5);
		// The model's z angle comes back in 0..360, so 360 is taken off to compare with the
		// negative twist, to two decimals.
		Assert.Equal(roll, craft.mShipModel.localRotation.eulerAngles.z - 360, 2);
		// the trail's outer vertex (x = 1, half the width) turns by half the roll about the flight axis
		Vector3 v = craft.mTrailTwist.newMeshes[0].mesh.vertices[1];
		// Atan2 of the vertex's y and x gives its angle about the flight axis, which must be
		// within one degree of half the roll.
		Assert.True(Mathf.Abs(Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg - roll * 0.5f) < 1, v.ToString());

		Vector3 camLocal = cam.localPosition;
		Run("press Slash");
		Assert.Contains("Photo mode on", Output);
		Assert.False(NGUIManager.Instance().gameHUD.gameObject.activeSelf);
		Vector3 focus = craft.transform.position, before = cam.position;
		// On entering photo mode the camera looks at the craft: a dot product above 0.999 is an
		// angle under about 2.6 degrees.
		Assert.True(Vector3.Dot(cam.forward, (focus - before).normalized) > 0.999f);
		Run("hold JoystickButton11 0.5");
		Assert.True((before - cam.position).magnitude > 1);
		// The stick orbits the camera: it moves more than one unit yet keeps its distance to the
		// craft.
		Assert.Equal((before - focus).magnitude, (cam.position - focus).magnitude, 2);
		cInput.ChangeKey("MouseUp", "PageUp", "None");	// the mouse wheel the zoom is bound to never turns here
		before = cam.position;
		Vector3 forward = cam.forward;
		Run("hold PageUp 0.2");
		cInput.ChangeKey("MouseUp", "Mouse Wheel Up", "None");
		// PageUp now acts as the zoom and must move the camera more than 10 units along its former
		// forward direction.
		Assert.True(Vector3.Dot(cam.position - before, forward) > 10);
		Run("press Slash");
		Assert.Contains("Photo mode off", Output);
		// Leaving photo mode puts the camera back at its local position and shows the HUD; the
		// craft has not moved because the game is still paused.
		Assert.Equal(camLocal, cam.localPosition);
		Assert.True(NGUIManager.Instance().gameHUD.gameObject.activeSelf);
		Assert.Equal(focus, craft.transform.position);
	}

	static ChunkSpawnPattern Pattern(int minStage, int maxStage, float frequency, int next = -1)
	{
		// NextPattern is stored one-based
		return new ChunkSpawnPattern { mMinStage = minStage, mMaxStage = maxStage, mStageFrequency = frequency, mNextPatternUserInput = next + 1 };
	}

	static string[] Choose(int stage, List<ChunkSpawnPattern> all, List<PatternSelection> previous = null)
	{
		List<PatternSelection> chosen;
		WorldSpawnManager.ChooseSpawnPatterns(stage, all, previous, out chosen);
		// Each choice becomes "index:weight" with up to two decimals, sorted so the comparisons
		// don't depend on the order of choice.
		return chosen.Select(c => c.patternIdx + ":" + c.patternWeight.ToString("0.##")).OrderBy(c => c).ToArray();
	}

	[Fact]
	public void PatternsAreChosenByRegionAndFrequencyWithTheirSequences()
	{
		// 1 and 2 start sequences (1: 3 -> 4 -> back to 3); 3 and 4 are sequence-only
		List<ChunkSpawnPattern> all = new List<ChunkSpawnPattern> { Pattern(0, -1, 1), Pattern(0, 0, 3, 3), Pattern(1, -1, 1, 4), Pattern(-1, -1, 1, 4), Pattern(-1, -1, 1, 3) };
		// Stage 0: patterns 0 and 1 with frequencies 1 and 3 share 1/4 and 3/4; 2 starts at stage
		// 1; 3 and 4 come in at weight 0 as steps of 1's sequence. Stage 1: 0 and 2 split evenly,
		// 1 ends at stage 0, and 2's sequence brings 4 and then 3.
		Assert.Equal(new[] { "0:0.25", "1:0.75", "3:0", "4:0" }, Choose(0, all));
		Assert.Equal(new[] { "0:0.5", "2:0.5", "3:0", "4:0" }, Choose(1, all));
		// last region's patterns are left out while more than three remain
		List<ChunkSpawnPattern> five = Enumerable.Range(0, 5).Select(i => Pattern(0, -1, i == 4 ? 2 : 1)).ToList();
		List<PatternSelection> previous = new List<PatternSelection> { new PatternSelection(0, 1), new PatternSelection(1, 0) };
		// With 0 and 1 already chosen before, 2, 3 and 4 remain with frequencies 1, 1 and 2,
		// giving 0.25, 0.25 and 0.5.
		Assert.Equal(new[] { "2:0.25", "3:0.25", "4:0.5" }, Choose(3, five, previous));
		string[] three = Choose(3, five);
		Assert.Equal(3, three.Length);
		// Without earlier choices three of the five are picked and their shares still add up to 1,
		// checked to one decimal.
		Assert.Equal(1.0, three.Sum(c => double.Parse(c.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture)), 1);
		// all chosen at frequency 0: equal shares
		Assert.Equal(new[] { "0:0.5", "1:0.5" }, Choose(0, new List<ChunkSpawnPattern> { Pattern(0, -1, 0), Pattern(0, -1, 0) }));
		Assert.Contains("punting", Output);
		// No pattern covers stage 2, so the result is empty and an error is logged.
		Assert.Empty(Choose(2, new List<ChunkSpawnPattern> { Pattern(0, 1, 1) }));
		Assert.Contains("Error: Couldn't find at last one valid pattern for stage2", Output);
		game.overrideParms = new GameEnvironmentOverride { patternIndex = 2 };
		// The override forces pattern 2 at weight 1, with its sequence steps 4 and 3 at 0.
		Assert.Equal(new[] { "2:1", "3:0", "4:0" }, Choose(0, all));
	}

	[Fact]
	public void PowerupChoiceFollowsUnlocksRegionsSpacingTheSunAndWarpLimits()
	{
		StartRound();
		PowerupPrefabInfo[] infos = sm.mPowerupPrefabs;	// tri, boost, jump, shield, region warp, pain
		Powerup_RandomSpawner spawner = new GameObject("spawner").AddComponent<Powerup_RandomSpawner>();
		MethodInfo validate = typeof(Powerup_RandomSpawner).GetMethod("ValidatePrefabSpawnChoice", BindingFlags.NonPublic | BindingFlags.Instance);
		// ValidatePrefabSpawnChoice is private, so it is called by reflection with a prefab's
		// info, a stage and an x position.
		System.Func<int, int, float, bool> ok = (i, stage, x) => (bool)validate.Invoke(spawner, new object[] { infos[i], stage, x });
		game.sunPivot.transform.eulerAngles = new Vector3(0, 180, 62);
		Assert.True(ok(0, 0, 0));
		// At level 1 the jump is locked, as in the unlock rules above; level 3 allows it.
		Assert.False(ok(2, 0, 0));
		game.mStats.Level = 3;
		Assert.True(ok(2, 0, 0));
		Assert.False(ok(1, 0, 0));	// boosts wait for 15% of the sun's way
		game.sunPivot.transform.eulerAngles = new Vector3(0, 180, 66);
		Assert.True(ok(1, 0, 0));
		game.mStats.Level = 6;
		// At level 6 the shield is refused in stage 0 but allowed in stage 1; the last prefab is
		// refused at stage 2 until its mMaxStage is set to 4, then allowed at 4 and refused at 5,
		// so the bound includes its own stage.
		Assert.False(ok(3, 0, 0));
		Assert.True(ok(3, 1, 0));
		Assert.False(ok(5, 2, 0));
		infos[5].mMaxStage = 4;
		Assert.True(ok(5, 4, 0));
		Assert.False(ok(5, 5, 0));

		// spacing per prefab from where a spawner last placed it; tris are exempt
		game.sunPivot.transform.eulerAngles = new Vector3(0, 180, 62);
		infos[0].mMinStage = 9;	// only the jump is left to choose
		int cls = game.worldDef.GetSpawnObjectIndex("powerup_spawner");
		Vector3 at = new Vector3(craft.transform.position.x + 900, 3, 300);
		Powerup_RandomSpawner s1 = (Powerup_RandomSpawner)sm.GetBuildingFromBucket(cls, at, Quaternion.identity);
		Assert.Equal(Powerup.PowerupType.PT_Jump, s1.spawnedPowerup.GetComponent<Powerup>().mType);
		// The jump placed at at.x is refused for another 2999 units and allowed again at 3000.
		Assert.False(ok(2, 0, at.x + 2999));
		Assert.True(ok(2, 0, at.x + 3000));
		infos[0].mMinStage = 0;
		Powerup_RandomSpawner s2 = (Powerup_RandomSpawner)sm.GetBuildingFromBucket(cls, at + Vector3.forward * 60, Quaternion.identity);
		Assert.Equal(Powerup.PowerupType.PT_Coin, s2.spawnedPowerup.GetComponent<Powerup>().mType);
		// The second spawner gets a tri, and tris pass the check even at the x where the jump was
		// placed.
		Assert.True(ok(0, 0, at.x));

		// region warps: unlocked, two blocks into the region with three left, 20 s after the last
		game.mStats.Level = 7;
		// At level 7 a warp is still refused at the very start of the region.
		Assert.False(ok(4, 1, 0));
		for (int block = 1; block <= 11; block++)
		{
			// Each step puts the craft in the middle of the next 960-unit block, high enough to
			// clear every building.
			craft.transform.position = new Vector3(block * 960 + 480, 500, 0);	// above the buildings
			EngineLoop.Step();
			if (block == 5)
			{
				Assert.Equal(2, sm.GetStageGridProgress());
				Assert.True(ok(4, 1, 0));
				// A warp used 5 s ago is inside the 20 s wait, so it is refused; resetting the
				// time to 0 keeps it from affecting later checks.
				Powerup_RandomSpawner.lastTimeUsedRegionWarp = Time.time - 5;
				Assert.False(ok(4, 1, 0));
				Powerup_RandomSpawner.lastTimeUsedRegionWarp = 0;
			}
			if (block == 9)
			{
				// With two blocks left, fewer than three remain, so warps are refused again.
				Assert.Equal(2, sm.GetStageGridRemaining());
				Assert.False(ok(4, 1, 0));
			}
		}
		// the region's blocks are done: region 2 begins
		Assert.Equal(1, sm.CurrentStage());
		Assert.Contains("label Region: Region 2", Output);
		// a warp pickup notes its time and carries the craft through the rest of the region
		craft.NotifyTouchedPowerup(Powerup.PowerupType.PT_RegionWarp, null);
		Assert.Equal(Time.time, Powerup_RandomSpawner.lastTimeUsedRegionWarp);
		Assert.Equal(2, sm.CurrentStage());
		// The stage jumped from 1 to 2, and a warp is refused right after one is used.
		Assert.False(ok(4, 2, 0));
	}

	[Fact]
	public void ColourOverridesStackByPriorityAndBlendInAndOut()
	{
		Run("wait 6");
		SunPivot sun = game.sunPivot;
		List<LightOverrideInstance> list = sun.mLightAndColorOverrides;
		foreach (string o in new[] { "a5", "b1", "c5", "d9", "a0" })
			sun.AddColorOverride(new LightOverride { mTag = o.Substring(0, 1), mPriority = o[1] - '0' });
		System.Func<string> order = () => string.Concat(list.Select(i => i.mOverride.mTag + i.mOverride.mPriority));
		// Overrides are kept in ascending priority, and equal priorities keep their order of
		// arrival (a5 before c5).
		Assert.Equal("a0b1a5c5d9", order());
		sun.RemoveColorOverride("a");
		// Removing tag "a" leaves a0 and takes only a5 out.
		Assert.Equal("a0b1c5d9", order());
		list.Clear();

		// red holds 1 s and blends out over 1 s; blue (half weight, applied later) blends in over 1 s and holds to 2 s
		Color red = new Color(1, 0, 0, 1), blue = new Color(0, 0, 1, 1);
		sun.AddColorOverride(new LightOverride { mPriority = 5, mOverrideSkyColor = true, mSkyColor = new ColorSerialized(0, 0, 255, 255), mBlendWeight = 0.5f, mBlendInTime = 1, mDuration = 2 });
		sun.AddColorOverride(new LightOverride { mPriority = 1, mOverrideSkyColor = true, mSkyColor = new ColorSerialized(255, 0, 0, 255), mDuration = 1, mBlendOutTime = 1,
			mOverrideAmbientColor = true, mAmbientColor = new ColorSerialized(0, 255, 0, 255), mOverrideSunColor = true, mSunColor = new ColorSerialized(0, 0, 0, 255) });
		// The updates add up to 0, 0.5, 1.5 and 2.1 s. At 0 red is full; at 0.5 blue is half
		// blended in at half weight, 0.25 over red; at 1.5 red is halfway out over white and blue,
		// fully in, lies at 0.5 on top; at 2.1 both have ended and the base colour is back.
		sun.UpdateColorOverrides(0);
		Near(red, sun.GetCurrentSkyColor(Color.white));
		Near(new Color(0, 1, 0, 1), sun.GetCurrentAmbientColor(Color.white));
		Near(Color.black, sun.GetCurrentSunlightColor(Color.white));
		sun.UpdateColorOverrides(0.5f);
		Near(Color.Lerp(red, blue, 0.25f), sun.GetCurrentSkyColor(Color.white));
		sun.UpdateColorOverrides(1);
		Near(Color.Lerp(Color.Lerp(Color.white, red, 0.5f), blue, 0.5f), sun.GetCurrentSkyColor(Color.white));
		Near(Color.Lerp(Color.white, Color.black, 0.5f), sun.GetCurrentSunlightColor(Color.white));
		sun.UpdateColorOverrides(0.6f);
		Assert.Empty(list);
		Near(Color.white, sun.GetCurrentSkyColor(Color.white));

		// a screen colour fades in from transparent and wakes the fade drawer
		GameObject drawer = RaceTheSunHUD.Instance().fadeManager.gameObject;
		Assert.False(drawer.activeSelf);
		sun.AddColorOverride(new LightOverride { mOverrideScreenColor = true, mScreenColor = new ColorSerialized(0, 0, 0, 255), mBlendInTime = 1, mDuration = 2 });
		sun.UpdateColorOverrides(0.5f);
		// A black screen colour blending in over 1 s has alpha 0.5 after 0.5 s, and this wakes the
		// fade drawer.
		Near(new Color(0, 0, 0, 0.5f), sun.GetCurrentScreenColor(sun.defaultScreenFadeColor));
		Assert.True(drawer.activeSelf);
	}

	[Fact]
	public void PickupsScoreTheMultiplierShieldTheCraftAndGiveJumps()
	{
		StartRound();
		Run("wait 1");
		CurrentRoundStats rs = game.roundStats;
		Assert.Equal(1, rs.multiplier);
		long score = rs.score;
		float dist = rs.distance;
		Run("wait 0.5");
		// With multiplier 1 the score grows by the distance flown, within one point of rounding.
		Assert.InRange(rs.score - score, (long)(rs.distance - dist) - 1, (long)(rs.distance - dist) + 1);

		// a tri in the craft's path: multiplier up by one, 100 points times the new multiplier
		GameObject tri = sm.mPowerupPrefabs[0].Prefab;
		Vector3 c = craft.transform.position;
		Object.Instantiate(tri, c + new Vector3(40, 0, 0), Quaternion.identity);
		Run("wait 0.4");
		// Collecting the tri raises the multiplier and the round's best to 2, adds 100 × 2 = 200
		// extra points and counts one coin; the score then grows by twice the distance.
		Assert.Equal(new long[] { 2, 2, 200, 1 }, new long[] { rs.multiplier, rs.currentRoundMaxMultiplier, rs.extraPoints, rs.coinsCollected });
		Assert.Contains("label Multiplier: x2", Output);
		score = rs.score;
		dist = rs.distance;
		Run("wait 0.3");
		Assert.InRange(rs.score - score, (long)(2 * (rs.distance - dist)) - 1, (long)(2 * (rs.distance - dist)) + 1);

		// a tri behind a building is not collected
		c = craft.transform.position;
		Object.Instantiate(tri, c + new Vector3(60, 0, 20), Quaternion.identity);
		// The building at (46, 18, 9) stands between the craft and the tri at (60, 0, 20), so the
		// multiplier stays at 2.
		PlaceBuilding(c + new Vector3(46, 18, 9));
		Run("wait 0.4");
		Assert.Equal(2, rs.multiplier);

		// a shield takes one building hit
		craft.NotifyTouchedPowerup(Powerup.PowerupType.PT_Shield, null);
		Assert.True(craft.mShieldObj.activeSelf);
		// Holding a shield blocks picking up another; the building hit afterwards uses up the
		// shield and the round goes on.
		Assert.False(craft.CanGrabPowerup(Powerup.PowerupType.PT_Shield));
		PlaceBuilding(craft.transform.position + new Vector3(40, 18, 0));
		Run("wait 0.4");
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
		Assert.False(craft.mShieldObj.activeSelf);

		// up to three jumps are held; Action spends one
		for (int i = 0; i < 3; i++)
			craft.NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null);
		// After three jumps no more can be picked up; Space spends one, lifting the craft over 10
		// units, and frees room for another.
		Assert.False(craft.CanGrabPowerup(Powerup.PowerupType.PT_Jump));
		Run("press Space", "wait 0.2");
		Assert.True(craft.transform.position.y > c.y + 10);
		Assert.True(craft.CanGrabPowerup(Powerup.PowerupType.PT_Jump));

		// unlocked starting multipliers add one each
		game.mStats.Level = 9;
		// Level 9 gives a start multiplier of 2 and level 21 gives 6.
		Assert.Equal(2, craft.GetStartMultiplier());
		game.mStats.Level = 21;
		Assert.Equal(6, craft.GetStartMultiplier());
		Assert.DoesNotContain("Error:", Output);
	}
}
