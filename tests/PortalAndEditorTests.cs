// Portal worlds, edit mode and pattern helpers, developer keys and the version check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The tests drive the game through the host's commands and read back game state and printed
/// labels; several of them depend on exact wait lengths and frame timing.
/// </summary>
public class PortalAndEditorTests : GameTest
{
	[Fact]
	public void DebugKeyPEntersTheVoidAndClearingItsRegionReturnsToTheNextRegion()
	{
		// A debug build is needed for the developer keys, P among them.
		Restart(true);
		StartRound();
		int region = game.spawnManager.CurrentStage();
		// Pressing P starts the portal event, which begins with a white screen fade.
		Run("press P", "wait 0.5");
		Color screen = game.sunPivot.GetCurrentScreenColor(game.sunPivot.defaultScreenFadeColor);
		// The fade is pure white with an alpha above 0.3, so the fade is visible by this point.
		Assert.True(screen.r == 1 && screen.g == 1 && screen.b == 1 && screen.a > 0.3f, "white fade " + screen);
		Assert.True(game.mPlayer.InShieldOrPortalEvent);
		// After five more seconds the player is inside The Void, and the HUD shows its name, its
		// author and the portal indicator.
		Run("wait 5");
		Assert.True(game.inPortalWorld);
		Assert.Equal("The Void", game.worldDef.worldName);
		Assert.Contains("label UserWorld_Name: The Void", Output);
		Assert.Contains("label UserWorld_Author: by Built-in", Output);
		Assert.True(game.mPlayer.hudObj.portalIndicatorObj.activeSelf);
		// After 27 more seconds the void region is cleared and the player returns to the Basic
		// world one stage past the region where the event began.
		Run("wait 27");
		Assert.False(game.inPortalWorld);
		Assert.Equal("Basic", game.worldDef.worldName);
		Assert.Equal(region + 1, game.spawnManager.CurrentStage());
		Assert.False(game.mPlayer.hudObj.portalIndicatorObj.activeSelf);
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
	}

	[Fact]
	public void PortalShowsByStageSpacingAndChanceOncePerRoundAndOnlyAnUnlockedOneCanBeEntered()
	{
		StartRound();
		// A copy of the template lets the test set the portal's rules without changing the
		// template.
		UserWorldPortal portal = ((GameObject)UnityEngine.Object.Instantiate(game.spawnTemplateObjRoot.FindChild("portal").gameObject)).GetComponent<UserWorldPortal>();
		portal.mMinStage = 2;
		portal.minDistanceBetweenPortals = 1000;
		// Stage 2, spacing 1000 and chance 1 leave the stage and spacing rules to decide in the
		// first checks.
		portal.spawnChance = 1;
		// The round state is cleared before spawning, so earlier spawns do not count.
		UserWorldPortal.ResetRound();
		Func<float, bool> spawnAt = d =>
		{
			// The distance is set before the spawn call, so the spacing rule measures from the
			// distance of the previous shown portal.
			game.roundStats.distance = d;
			portal.OnSpawnedInWorld();
			return portal.portalObject.activeSelf;
		};
		game.spawnManager.OverrideStage(1);
		// Stage 1 is below the minimum of 2, so the portal stays hidden.
		Assert.False(spawnAt(5000));
		game.spawnManager.OverrideStage(2);
		Assert.True(spawnAt(5000));
		// 5900 is only 900 past the portal shown at 5000, so it stays hidden, while 6000 is
		// exactly 1000 past it and is shown, so the spacing is met at equality.
		Assert.False(spawnAt(5900));
		Assert.True(spawnAt(6000));
		portal.spawnChance = 0;
		// A chance of 0 hides it even though every other rule is met.
		Assert.False(spawnAt(8000));
		portal.spawnChance = 1;
		game.inPortalWorld = true;
		// No portal shows while the player is already in a portal world, or after a portal was
		// entered this round.
		Assert.False(spawnAt(9000));
		game.inPortalWorld = false;
		game.roundStats.enteredPortal = true;
		Assert.False(spawnAt(9000));
		game.roundStats.enteredPortal = false;

		// locked at level 1: shown without core or trigger, so flying through does nothing
		Assert.True(spawnAt(10000));
		// At level 1 portals are still locked, so the portal shows without its core.
		Assert.False(portal.portalCore.activeSelf);
		// Placing the portal on the player and waiting one short step checks that flying through a
		// locked portal starts no event.
		portal.transform.position = game.mPlayer.transform.position;
		Run("wait 0.1");
		Assert.False(game.mPlayer.InShieldOrPortalEvent);

		PlayerStats logic = game.mStatsLogic;
		// The unlock level is found by looking up the feature's index in mUnlockItems and reading
		// the same index in mUnlockLevels.
		game.mStats.Level = logic.mUnlockLevels[Array.IndexOf(logic.mUnlockItems, ItemID.Feature_UserWorldPortals)];
		UserWorldPortal.ResetRound();
		Assert.True(spawnAt(11000));
		// Once unlocked, the core is shown, and flying through starts the portal event.
		Assert.True(portal.portalCore.activeSelf);
		portal.transform.position = game.mPlayer.transform.position;
		Run("wait 0.1");
		Assert.True(game.mPlayer.InShieldOrPortalEvent);
		// Recycling into the pool hides the portal object again.
		portal.RecycledIntoPool();
		Assert.False(portal.portalObject.activeSelf);
	}

	[Fact]
	public void OverrideFileNameEntersEditModeWithTheSunOnTheSliderAndEndEditModeReturnsToTheEditorScreen()
	{
		// Six seconds pass the launch sequence before the override is set.
		Run("wait 6");
		// With an override naming a built-in world, going to the launch screen opens that world in
		// edit mode.
		game.overrideParms = new GameEnvironmentOverride { fileName = "Basic", filePath = GameState.BUILTIN_WORLD_DIR };
		game.GotoLaunchScreen(false);
		Assert.Equal(CurrentGameState.GS_EditMode, game.mCurrentState);
		WorldEditor editor = game.editor;
		Assert.Equal("Basic", editor.worldDef.worldName);
		editor.sunSliderPct = 0.5f;
		Run("wait 0.1");
		// The sun follows the slider between sunBeginRotation and 95: if sunBeginRotation were 5,
		// the slider at 0.5 would give a rotation of 50.
		Assert.Equal(Mathf.Lerp(editor.worldDef.sunBeginRotation, 95, 0.5f), game.sunPivot.transform.eulerAngles.z, 1);

		game.EndEditMode();
		Run("wait 0.1");
		// The editor object counts as false once it has been destroyed.
		Assert.False(editor);
		Assert.Equal(CurrentGameState.GS_LaunchScreen, game.mCurrentState);
		Assert.True(NGUIManager.Instance().screen_Editor.gameObject.activeInHierarchy);

		// A world file that does not exist keeps the game out of edit mode and logs an error.
		game.overrideParms = new GameEnvironmentOverride { fileName = "NoSuchWorld", filePath = GameState.BUILTIN_WORLD_DIR };
		game.GotoLaunchScreen(false);
		Assert.NotEqual(CurrentGameState.GS_EditMode, game.mCurrentState);
		Assert.Contains("Error: Couldn't find world file", Output);
	}

	[Fact]
	public void DebugKeysResetSavesToggleTheHudKickTheSunAndScaleTime()
	{
		Restart(true);
		StartRound();
		// R in a debug build clears PlayerPrefs, sets the level back to 1 and zeroes the saved
		// high score.
		PlayerPrefs.SetInt("t4_key", 1);
		game.mStats.Level = 5;
		SaveGame.SetLong("LocalHighscore", 99);
		Run("press R");
		Assert.Equal(-1, PlayerPrefs.GetInt("t4_key", -1));
		Assert.Equal(1, game.mStats.Level);
		Assert.Equal(0L, SaveGame.GetLong("LocalHighscore", -1));

		Camera hud = NGUIManager.Instance().GetComponent<Camera>();
		// H toggles the HUD camera off and back on.
		Run("press H");
		Assert.False(hud.enabled);
		Run("press H");
		Assert.True(hud.enabled);

		Run("wait 4.5");
		float z = game.sunPivot.transform.eulerAngles.z;
		// Equals pushes the sun forward by more than a degree over five seconds, and Minus then
		// pushes it back by more than a degree.
		SunPress("Equals");
		Run("wait 5");
		Assert.True(game.sunPivot.transform.eulerAngles.z - z > 1, "+ kicks the sun on");
		z = game.sunPivot.transform.eulerAngles.z;
		SunPress("Minus");
		Run("wait 2.5");
		Assert.True(game.sunPivot.transform.eulerAngles.z - z < -1, "- kicks the sun back");

		// With LeftShift held, the same keys scale time: Equals doubles it to 2, and Minus sets it
		// back to 1.
		Input.SetKey(KeyCode.LeftShift, true);
		SunPress("Equals");
		Assert.Equal(2, Time.timeScale);
		SunPress("Minus");
		Assert.Equal(1, Time.timeScale);
		Input.SetKey(KeyCode.LeftShift, false);
	}

	// SunPivot.Update reads its keys only on even frames
	void SunPress(string key)
	{
		// When the frame count is even, one frame is stepped first, so it is always odd before the
		// press is run.
		if (Time.frameCount % 2 == 0)
			EngineLoop.Step();
		Run("press " + key);
	}

	[Fact]
	public void VersionCheckFlagsOnlyANewerBackendVersionAndFinishesWhenUnreachable()
	{
		string file = Path.Combine(dataDir, "server", "version.txt");
		WithServer(true, () =>
		{
			// 1.02 is newer than the game's version, so the check reports an update; the game's
			// own VersionString does not.
			File.WriteAllText(file, "1.02\n");
			Assert.True(CheckVersion());
			File.WriteAllText(file, GameState.VersionString);
			Assert.False(CheckVersion());
		});
		// With nothing listening on the port, the check still has to finish, and it reports no
		// update.
		WithServer(false, () => Assert.False(CheckVersion()));
	}

	bool CheckVersion()
	{
		// Both flags are cleared first so that a result left from an earlier check cannot pass for
		// this one.
		game.bNewVersionAvailable = false;
		game.bFinishedVersionCheck = false;
		game.StartCoroutine(game.CheckForGameUpdate());
		// Stepping stops once the check finishes, or after 600 frames, so that a check which never
		// ends fails the assertion instead of hanging.
		for (int i = 0; i < 600 && !game.bFinishedVersionCheck; i++)
			EngineLoop.Step();
		Assert.True(game.bFinishedVersionCheck);
		return game.bNewVersionAvailable;
	}

	[Fact]
	public void PatternHelpersKeepObjectsSortedAndFootprintsAndCountsConsistent()
	{
		ChunkSpawnPattern p = SpawnPatternUtils.GetNewSpawnPattern();
		foreach (int idx in new[] { 9, 130, 2, 5 })
			SpawnPatternUtils.AddObjectToPattern(p, idx, 0);
		// Objects stay sorted by grid index, and a second object at 5 with class 1 is placed
		// before the existing one at 5, so it sits at index 1.
		SpawnPatternUtils.AddObjectToPattern(p, 5, 1);
		Assert.Equal(new[] { 2, 5, 5, 9, 130 }, p.spawnObjects.Select(o => o.gridIdx));
		Assert.Equal(1, p.spawnObjects[1].classIdx);
		// With 64 cells to a row, grid index 130 = 2 * 64 + 2 lies in row 2 and is the fifth
		// object (index 4); row 1, from 64 to 127, holds nothing, which gives -1.
		Assert.Equal(4, SpawnPatternUtils.FindRowStartIdx(p, 2));
		Assert.Equal(-1, SpawnPatternUtils.FindRowStartIdx(p, 1));
		// Row 2, column 2 is grid index 130, which is occupied.
		Assert.True(SpawnPatternUtils.IsSpaceTaken(2, 2, p));
		SpawnPatternUtils.UpdateBuildingState(0, 5, p, true, null);
		SpawnPatternUtils.UpdateBuildingState(2, 64, p, false, null);
		// The first call leaves one object at 5, of class 0, and the second adds one at 64, which
		// sorts into index 3.
		Assert.Equal(new[] { 2, 5, 9, 64, 130 }, p.spawnObjects.Select(o => o.gridIdx));
		Assert.Equal(0, p.spawnObjects[1].classIdx);
		Assert.Equal(3, SpawnPatternUtils.GetObjectIndexAtGridIndex(p, 64));

		byte[] fp = new byte[ChunkSpawnPattern.SPAWNPATTERN_COUNT];
		GridPoint[] square = { new GridPoint(0, 0), new GridPoint(0, 1), new GridPoint(1, 0), new GridPoint(1, 1) };
		// The 2 by 2 square placed at row 10, column 10 marks exactly four cells.
		SpawnPatternUtils.PlaceBuildingFootprint(fp, 10, 10, square);
		Assert.Equal(4, fp.Count(b => b != 0));
		// A square at 11, 11 overlaps the cell at 11, 11, while one at 12, 10 only touches the
		// first square and fits.
		Assert.False(SpawnPatternUtils.CheckBuildingFootprintForSpace(fp, 11, 11, square));
		Assert.True(SpawnPatternUtils.CheckBuildingFootprintForSpace(fp, 12, 10, square));
		// At column 63 the square would need column 64, which lies past the end of the row, so it
		// is rejected.
		Assert.False(SpawnPatternUtils.CheckBuildingFootprintForSpace(fp, 20, 63, square));
		// Placing again with value 0 clears the four cells, and the overlap check passes again.
		SpawnPatternUtils.PlaceBuildingFootprint(fp, 10, 10, square, 0);
		Assert.True(SpawnPatternUtils.CheckBuildingFootprintForSpace(fp, 11, 11, square));
		// placing skips cells past the array's end
		SpawnPatternUtils.PlaceBuildingFootprint(fp, 63, 62, square, 2);
		// Row 63 holds cells 4032 to 4095, so columns 62 and 63 are 4094 and 4095, and the two
		// cells in row 64 would start at 4096 or later.
		Assert.Equal(new[] { 4094, 4095 }, Enumerable.Range(0, fp.Length).Where(i => fp[i] == 2));

		WorldDefinition world = new WorldDefinition();
		for (int i = 0; i < 3; i++)
			world.ObjectDefinitions.Add(new SpawnObjectInfo { id = "o" + i, prefab = i < 2 ? GameObject.CreatePrefab("o" + i) : null });
		p.spawnObjects.Add(new WorldObj(200, 1) { disabled = true });
		p.spawnObjects.Add(new WorldObj(300, 2));
		// These add a disabled object, an object of class 2 (the definition without a prefab) and
		// an object of class 7, which has no definition.
		p.spawnObjects.Add(new WorldObj(400, 7));
		SpawnPatternUtils.CalculatePatternMetadata(new SpawnPatternCollection { mPatterns = new List<ChunkSpawnPattern> { p } }, world);
		// The 4 matches the class-0 objects at 2, 5, 9 and 130, and none of the added objects
		// raises any count.
		Assert.Equal(new[] { 4, 0, 0 }, p.mClassCounts);
		Assert.Contains("Warning: Patterns reference object with null prefab! Index: 2. ID: o2", Output);
		Assert.Contains("Warning: Object in pattern 0 has object index out of range: 7", Output);
		// 50 gives 52 buildings, yet 52 buildings give a default difficulty of 48, so the two
		// helpers are not exact inverses.
		Assert.Equal(52, SpawnPatternUtils.CalcNumBuildingsForDifficulty(50));
		Assert.Equal(48, SpawnPatternUtils.CalcPatternDefaultDifficulty(new ChunkSpawnPattern { spawnObjects = Enumerable.Range(0, 52).Select(i => new WorldObj(i, 0)).ToList() }));
	}
}
