// Round end and progress saving; objectives and levels, unlock rules, save merging and resets.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundEndTests : GameTest
{
	PlayerCurrentStats Stats { get { return game.mStats; } }
	PlayerStats Logic { get { return game.mStatsLogic; } }

	// The craft's death path, as a crash takes it.
	void Crash()
	{
		// SendMessage calls Die by name on the player object's components; the string passed is
		// the text the round-end screen shows in EpitaphLabel.
		game.mPlayer.SendMessage("Die", "You crashed.");
	}

	[Fact]
	public void RoundEnd_CountsUpSubmitsSavesThenPlayAgainAndHome()
	{
		StartRound();
		// The score is read before the crash because the round-end screen counts up to it; it must
		// be positive so the count-up from 0 and the new-highscore text have something to show.
		long score = game.mPlayer.Score();
		Assert.True(score > 0);
		Crash();
		// Four seconds give the count-up time to finish. The label is expected first at 0 and last
		// at the score with group separators ("n0"), so the last ScoreLabel line is compared
		// exactly.
		Run("wait 4");
		string o = Output;
		Assert.Contains("label EpitaphLabel: You crashed.", o);
		Assert.Contains("label ScoreLabel: 0\n", o);
		Assert.Equal("label ScoreLabel: " + score.ToString("n0"), o.Split('\n').Last(l => l.StartsWith("label ScoreLabel")));
		Assert.Contains("label HighscoreLabel: NEW HIGHSCORE", o);
		Assert.Contains("label RunStatsLabel: Tris Collected: ", o);
		Assert.Contains("label RunStatsLabel: Tri Points:", o);
		Assert.Contains("label RankLabel: Daily Rank: 1", o);
		Assert.Contains("label Objective2: Play 3 runs (1/3)", o);
		Assert.Contains("label PlayAgainBtnLabel: Play Again", o);
		// The best score is kept in PlayerPrefs as the plain number string, not the formatted one.
		Assert.Equal(score.ToString(), PlayerPrefs.GetString("LocalHighscore"));

		Run("click PlayAgainBtn", "wait 0.2");
		Assert.Equal(CurrentGameState.GS_Playing, game.mCurrentState);
		// the whoosh pool holds live objects again, not those the round cleanup destroyed
		Assert.NotEmpty(game.spawnManager.WhizbyObjects);
		// Assert.True on a UnityEngine.Object uses its bool conversion, which is false for a
		// destroyed object, so every pooled entry must still be alive.
		Assert.All(game.spawnManager.WhizbyObjects, w => Assert.True(w));
		Crash();
		// from the second round on, the objectives hint waits for its target's click
		Run("wait 2.5", "press Return", "wait 0.5");
		// At the second round end the label shows the stored best, the first round's score, in
		// place of NEW HIGHSCORE.
		Assert.Contains("label HighscoreLabel: (Your Best: " + score.ToString("n0") + ")", Output);
		Run("click HomeBtn");
		Assert.Equal(CurrentGameState.GS_LaunchScreen, game.mCurrentState);
	}

	[Fact]
	public void RoundEnd_CompletesObjectivesShowsLevelupsAndSwaps()
	{
		StartRound();
		// Forcing every slot's objective to finish before the crash makes the round end award them
		// together, which yields the two level-ups checked below.
		for (int i = 0; i < PlayerStats.NUM_OBJECTIVES; i++)
			Logic.ForceObjectiveFinish(Stats, -1);
		Crash();
		Run("wait 2");
		Assert.Contains("label Objective0: COMPLETE! Collect 5 tris in one run (5/5) +100 XP", Output);
		// Level-ups come one panel at a time: LEVEL 3 must not show until LevelupNextBtn is
		// clicked.
		Assert.Contains("label LevelupLabel: LEVEL 2\nUnlocked: Pickup Jump", Output);
		Assert.DoesNotContain("LEVEL 3", Output);
		Run("click LevelupNextBtn", "wait 1.5");
		Assert.Contains("label LevelupLabel: LEVEL 3\nUnlocked: Pickup SpeedBoost", Output);
		Run("click LevelupNextBtn", "wait 0.5");
		// After the last panel: level 3 with 150 to go, all three slots swapped for objectives 3,
		// 4 and 5 with progress cleared, and the level written to PlayerPrefs.
		Assert.Equal(3, Stats.Level);
		Assert.Equal(150, Stats.XpToNextLevel);
		Assert.Equal(new[] { 3, 4, 5 }, Stats.objectiveSlots);
		Assert.Equal(new[] { 0, 0, 0 }, Stats.objectiveProgress);
		Assert.Contains("label Objective2: Jump twice (0/2)", Output);
		Assert.Equal(3, PlayerPrefs.GetInt(PlayerStats.STATNAME_LEVEL));
		Assert.Contains("label PlayAgainBtnLabel: Play Again", Output);
	}

	[Fact]
	public void Stats_RecordsSumsObjectiveProgressAndXp()
	{
		// Clearing the local save first lets InitializeStats start from the default slots listed
		// in the trailing comment.
		SaveGame.LocalSaveData().Clear();
		PlayerCurrentStats s = new PlayerCurrentStats();
		Logic.InitializeStats(s);	// slots 0..2: 5 tris in a run, a region in a run, 3 runs in total
		Logic.UpdateStat(s, PlayerStatType.Score, 500);
		Logic.UpdateStat(s, PlayerStatType.Score, 300);
		Logic.UpdateStat(s, PlayerStatType.CoinsCollected, 2);
		Logic.UpdateStat(s, PlayerStatType.CoinsCollected, 2);
		Logic.UpdateStat(s, PlayerStatType.RoundsPlayed, 1);
		// Score with true gives 500, the better of the two updates and not their 800 sum;
		// CoinsCollected with false gives 4, the round's sum.
		Assert.Equal(500, Logic.GetStat(s, PlayerStatType.Score, true));
		Assert.Equal(4, Logic.GetStat(s, PlayerStatType.CoinsCollected, false));
		// Trace: slot 0 (5 tris in a run) took 2 + 2 coins = 4, slot 1 took nothing, slot 2 (3
		// runs in total) took the one round.
		Assert.Equal(new[] { 4, 0, 1 }, s.objectiveProgress);

		// After ResetRound one coin reads 1 for the round and 5 with true, the earlier 4 plus 1.
		// Slot 0 restarts at 1, while slot 2, a running total, goes from 1 to 1 + 5 = 6.
		Logic.ResetRound(s);
		Logic.UpdateStat(s, PlayerStatType.CoinsCollected, 1);
		Logic.UpdateStat(s, PlayerStatType.RoundsPlayed, 5);
		Assert.Equal(1, Logic.GetStat(s, PlayerStatType.CoinsCollected, false));
		Assert.Equal(5, Logic.GetStat(s, PlayerStatType.CoinsCollected, true));
		Assert.Equal(new[] { 1, 0, 6 }, s.objectiveProgress);
		// EndRoundFixObjectives caps progress at the target, so slot 2 drops from 6 to 3 and
		// counts as complete; slot 0 at 1 of 5 does not.
		Logic.EndRoundFixObjectives(s);
		Assert.Equal(3, s.objectiveProgress[2]);
		Assert.True(Logic.IsObjectiveComplete(s, 2));
		Assert.False(Logic.IsObjectiveComplete(s, 0));

		// Completing objective 2 returns the 100 XP it grants, which lifts the stats to level 2
		// with 150 to go.
		Assert.Equal(100, Logic.CompleteObjective(s, 2));
		Assert.Equal(2, s.Level);
		Assert.Equal(150, s.XpToNextLevel);
		Logic.AddXP(s, 400);	// 150 to level 3, 200 to level 4, 50 carried
		Assert.Equal(4, s.Level);
		Assert.Equal(200, s.XpToNextLevel);
		// ForceLevelUp raises exactly one level; the test expects 300 to go at level 5, not the
		// 200 that were left before it.
		Logic.ForceLevelUp(s);
		Assert.Equal(5, s.Level);
		Assert.Equal(300, s.XpToNextLevel);
		// A grant far past the cap stops at MaxLevel with 0 left to the next level.
		Logic.AddXP(s, 1000000);
		Assert.Equal(Logic.MaxLevel(), s.Level);
		Assert.Equal(0, s.XpToNextLevel);

		// Slot 2, completed above, is the only slot replaced: it gets objective 3 and its progress
		// and done flag are cleared, while slots 0 and 1 keep objectives 0 and 1.
		Logic.SwapCompletedObjectives(s);
		Assert.Equal(new[] { 0, 1, 3 }, s.objectiveSlots);
		Assert.Equal(0, s.objectiveProgress[2]);
		Assert.False(s.objectiveDone[2]);
	}

	[Theory]
	[InlineData(1, ItemID.Pickup_Jump, false, false)]
	[InlineData(2, ItemID.Pickup_Jump, true, true)]
	[InlineData(14, ItemID.Ability_Magnet, true, false)]
	[InlineData(14, ItemID.Ability_Magnet2, true, true)]
	[InlineData(1, ItemID.Undefined, true, false)]
	public void Unlocks_ByLevel(int level, ItemID item, bool unlocked, bool active)
	{
		// Only Level is set. Unlocked and active differ: Magnet at level 14 is unlocked but not
		// active while Magnet2 is both, and Undefined counts as unlocked but never active.
		PlayerCurrentStats s = new PlayerCurrentStats() { Level = level };
		Assert.Equal(unlocked, Logic.IsItemUnlocked(s, item));
		Assert.Equal(active, Logic.IsAbilityActive(s, item));
	}

	static Dictionary<string, object> Fresh()
	{
		// Turns the fresh key list into a dictionary so each test can set either side of a merge
		// by key name.
		return SaveGame.KeyListToDictionary(SaveGame.GetFreshSaveData());
	}

	[Theory]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Greater, 3, 5, 5)]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Greater, 5, 3, 5)]
	[InlineData(SaveKeyType.Long, SaveUpdateType.Greater, 7L, 9L, 9L)]
	[InlineData(SaveKeyType.Float, SaveUpdateType.Greater, 1.5f, 0.5f, 1.5f)]
	[InlineData(SaveKeyType.String, SaveUpdateType.Greater, "a", "b", "b")]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Lesser, 3, 5, 3)]
	[InlineData(SaveKeyType.Long, SaveUpdateType.Lesser, 9L, 7L, 7L)]
	[InlineData(SaveKeyType.Float, SaveUpdateType.Lesser, 1.5f, 0.5f, 0.5f)]
	[InlineData(SaveKeyType.String, SaveUpdateType.Lesser, "a", "b", "a")]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Always, 3, 5, 5)]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Never, 3, 5, 3)]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Lesser, null, 5, 5)]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Greater, 3, null, 3)]
	[InlineData(SaveKeyType.Int, SaveUpdateType.Always, null, null, 42)]
	public void SaveMerge_ByUpdateType(SaveKeyType type, SaveUpdateType update, object local, object remote, object expected)
	{
		// The signature joins the static ReadOnlySaveKeys list only for this case; the finally
		// removes it so a failed assert can't leave it behind for other tests.
		SaveGame.Init();
		SaveKeySignature key = new SaveKeySignature() { key = "test_key", type = type, updateType = update, defaultVal = 42 };
		SaveGame.ReadOnlySaveKeys.Add(key);
		try
		{
			Dictionary<string, object> l = Fresh(), r = Fresh();
			l[key.key] = local;
			r[key.key] = remote;
			// Greater and Lesser compare within the key's type, with "a" below "b" for strings;
			// Always takes remote, Never keeps local. A null side yields the other side's value,
			// and both null yield defaultVal 42.
			Assert.Equal(expected, SaveGame.MergeSaveDataDictionary(l, r)[key.key]);
		}
		finally
		{
			SaveGame.ReadOnlySaveKeys.Remove(key);
		}
	}

	[Fact]
	public void SaveMerge_ProgressFollowsSlotAndXpFollowsLevel()
	{
		SaveGame.Init();
		Dictionary<string, object> l = Fresh(), r = Fresh();
		// Slot 0: remote's larger slot 4 wins and brings its progress 0, not the local 1. Slot 1:
		// local slot 5 wins, so progress is the local 0 though remote holds 7.
		l["objective_slot0"] = 3; l["objective_progress0"] = 1;
		r["objective_slot0"] = 4; r["objective_progress0"] = 0;
		l["objective_slot1"] = 5; l["objective_progress1"] = 0;
		r["objective_slot1"] = 4; r["objective_progress1"] = 7;
		// Slot 2 keeps the fresh slot value on both sides, so progress takes the larger, 2.
		l["objective_progress2"] = 1; r["objective_progress2"] = 2;
		// Remote's higher level 4 wins and its XP to next level, 180, comes with it.
		l["player_level"] = 3; l["player_xp_to_next_level"] = 50;
		r["player_level"] = 4; r["player_xp_to_next_level"] = 180;
		Dictionary<string, object> m = SaveGame.MergeSaveDataDictionary(l, r);
		Assert.Equal(new object[] { 4, 0, 5, 0, 2, 2, 4, 180 }, new[] { m["objective_slot0"], m["objective_progress0"],
			m["objective_slot1"], m["objective_progress1"], m["objective_slot2"], m["objective_progress2"], m["player_level"], m["player_xp_to_next_level"] });

		r["player_level"] = 3; r["player_xp_to_next_level"] = 20;	// equal levels: the local XP stays
		Assert.Equal(50, SaveGame.MergeSaveDataDictionary(l, r)["player_xp_to_next_level"]);
		// Local level 5 now wins, so its 50 is kept for that reason instead.
		l["player_level"] = 5;
		Assert.Equal(50, SaveGame.MergeSaveDataDictionary(l, r)["player_xp_to_next_level"]);
	}

	[Fact]
	public void ProgressSaving_LocalAndOnline_MergedOnNextStart()
	{
		Run("wait 5");
		Stats.Level = 4;
		Stats.XpToNextLevel = 77;
		Stats.objectiveSlots[1] = 6;
		Stats.objectiveProgress[1] = 2;
		// 5,000,000,000 is above int.MaxValue, so this checks that SetLong and GetLong keep a full
		// 64-bit value across the restart.
		SaveGame.SetLong("LocalHighscore", 5000000000L);
		game.mOptions.mMusicVolume = 0.5f;
		game.SerializeOptions(true);
		// Options and stats are both saved before the restart; the following wait lets that save
		// run.
		Logic.SaveToDisk(Stats, true);
		Run("wait 1");
		// the local copy falls behind the online one
		PlayerPrefs.SetInt(PlayerStats.STATNAME_LEVEL, 2);
		PlayerPrefs.SetInt(PlayerStats.STATNAME_XP_TO_NEXT_LEVEL, 5);
		// After the restart the online copy's level 4 beats the local 2, so its XP 77 returns with
		// it, as the merge rules above require.
		Restart();
		Run("wait 5");
		Assert.Contains("Loaded and merged online save file.", Output);
		Assert.Equal(4, Stats.Level);
		Assert.Equal(77, Stats.XpToNextLevel);
		Assert.Equal(new[] { 0, 6, 2 }, Stats.objectiveSlots);
		Assert.Equal(2, Stats.objectiveProgress[1]);
		Assert.Equal(5000000000L, SaveGame.GetLong("LocalHighscore", 0));
		Assert.Equal(0.5f, game.mOptions.mMusicVolume);
	}
}
