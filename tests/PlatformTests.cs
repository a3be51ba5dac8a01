// Leaderboards and PSN services: boards, paging, day wrap, friends ranks, submit failure, trophies, online save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Sony.NP;
using UnityEngine;
using Xunit;

public class PlatformTests : GameTest
{
	string Psn(string file)
	{
		// An empty file name gives the folder itself, which StartUp creates.
		return Path.Combine(dataDir, "psn", file);
	}

	// The PSN stand-in's day index and the date code its daily scores carry.
	static int Today { get { return (int)(DateTime.UtcNow.Date.Ticks / TimeSpan.TicksPerDay % 7); } }

	static string Code(int daysBack)
	{
		// Gives the UTC date that lies daysBack days ago, so Code(0) is today's date and Code(1)
		// is yesterday's.
		return DateTime.UtcNow.Date.AddDays(-daysBack).ToString("yyyyMMdd");
	}

	// Entries (score, name) on a board of the first world, kept by the PSN stand-in.
	void Board(string board, string code, params object[] scoreName)
	{
		// Each pair becomes one line of the form score, tab, name, tab, date code;
		// Board("alltime", Code(0), 300, "Pal") writes board_Basic_alltime.txt holding 300, Pal
		// and today's code. scoreName must hold whole pairs, because an odd count reads past its
		// end.
		string text = string.Empty;
		for (int i = 0; i < scoreName.Length; i += 2)
			text += scoreName[i] + "\t" + scoreName[i + 1] + "\t" + code + "\n";
		File.WriteAllText(Psn("board_Basic_" + board + ".txt"), text);
	}

	void StartUp(bool offline = false)
	{
		// The folder has to exist before user.txt and the offline marker can be written into it.
		Directory.CreateDirectory(Psn(string.Empty));
		File.WriteAllLines(Psn("user.txt"), new[] { "1", "Tester" });
		if (offline)
			File.WriteAllText(Psn("offline"), string.Empty);
		// The five seconds let the startup sequence read the files above before a test goes on.
		Run("wait 5");
	}

	void RoundToGameOver()
	{
		StartRound();
		// Dying ends the round, and the 1.5 second wait gives the game-over screen time to show
		// its rank label.
		game.mPlayer.SendMessage("Die", "You crashed.");
		Run("wait 1.5");
	}

	static string Row(int rank, string name, object score)
	{
		// Rows are printed as three label lines, so joining two Row results checks both their
		// content and their order.
		return "label ranklabel: " + rank + "\nlabel username: " + name + "\nlabel score: " + score + "\n";
	}

	[Fact]
	public void Leaderboards_FromGameOver_RowsModesDaysAndCancel()
	{
		StartUp();
		// With one score of 1000000 already on today's daily board, the player's score from a
		// short round ranks second.
		Board("daily" + Today, Code(0), 1000000, "Rival");
		RoundToGameOver();
		long score = game.mPlayer.Score();
		Assert.Contains("label RankLabel: Daily Rank: 2", Output);
		ClearOutput();
		Run("click LeaderboardBtn");
		Assert.Contains("label DialogTitle: LOADING", Output);
		Run("wait 1");
		Assert.Contains("label LeaderboardTitle: Daily (Worldwide)\n", Output);
		// The rival comes first and the player second, showing that the player's score was
		// submitted.
		Assert.Contains(Row(1, "Rival", 1000000) + Row(2, "Tester", score), Output);
		Assert.Matches("label LeaderboardTimeLeft: \\d\\d:\\d\\d:\\d\\d", Output);
		Assert.Contains("label DayLabel: TODAY", Output);

		ClearOutput();
		// Two presses of RightBracket step from the daily board to the all-time board.
		Run("press RightBracket", "wait 0.5", "press RightBracket", "wait 0.5");
		Assert.Contains("label LeaderboardTitle: All Time (Worldwide)", Output);
		Assert.Contains(Row(1, "Tester", score), Output);
		Run("press LeftBracket", "wait 0.5", "press LeftBracket", "wait 0.5");
		Assert.Contains("label LeaderboardTitle: Daily (Worldwide)", Output);
		ClearOutput();
		// No board file was written for the previous day, so that day shows no scores and no
		// player row.
		Run("click PrevDayBtn", "wait 1");
		Assert.Contains("label LeaderboardStatus: No Scores Found", Output);
		Assert.DoesNotContain("username: Tester", Output);

		// This button closes the leaderboard screen.
		Run("press Joystick1Button1");
		Assert.False(NGUIManager.Instance().screen_Leaderboards.gameObject.activeSelf);
		ClearOutput();
		// Cancelling while the board is still loading keeps the screen closed, and no rows are
		// printed afterwards.
		Run("click LeaderboardBtn", "click DialogCancel", "wait 1");
		Assert.False(NGUIManager.Instance().screen_Leaderboards.gameObject.activeSelf);
		Assert.DoesNotContain("label username:", Output);
	}

	[Fact]
	public void Leaderboards_PageBy25AndPreviousDayWrapsTheIndex()
	{
		StartUp();
		List<object> entries = new List<object>();
		// Thirty entries with scores 1000 - i give ranks 1 to 30 holding 999 down to 970, which is
		// more than one page of 25.
		for (int i = 1; i <= 30; i++)
			entries.AddRange(new object[] { 1000 - i, "P" + i });
		Board("daily" + Today, Code(0), entries.ToArray());
		game.ActivateLeaderboard(game.mAllGameTypes[0]);
		Run("wait 1");
		// The first page ends at rank 25 (P25, 975) followed by a NEXT entry in the 26th slot.
		Assert.Contains(Row(25, "P25", 975) + "label score: (NEXT)", Output);
		Assert.DoesNotContain("P26", Output);
		ClearOutput();
		// Slot 25 counts from 0 and so is the NEXT entry; the second page starts with BACK and
		// holds ranks 26 to 30, and it has no NEXT because nothing comes after rank 30.
		Run("click 25", "wait 1");
		Assert.Contains("label score: (BACK)\n" + Row(26, "P26", 974), Output);
		Assert.Contains(Row(30, "P30", 970), Output);
		Assert.DoesNotContain("(NEXT)", Output);
		ClearOutput();
		// On the second page slot 0 is BACK, which returns to the first page.
		Run("click 0", "wait 1");
		Assert.Contains(Row(1, "P1", 999), Output);
		Assert.DoesNotContain("(BACK)", Output);

		// the server's day index is 0: the day before is the last of the daily boards
		Board("daily6", Code((Today + 1) % 7), 5, "Wrapped");
		// The Wrapped entry written just above carries the date when day index 6 last ran: with
		// Today at 3 that was (3 + 1) % 7 = 4 days back. With the server index set to 0, the
		// previous day must wrap round to board daily6.
		game.OnServerInfoReceived(new CurrentServerInfo() { leaderboardIndex = 0, dateTimeLeft = 60000, currentLeaderboardDate = DateTime.UtcNow.Date });
		Run("wait 1", "click PrevDayBtn", "wait 1");
		Assert.Contains(Row(1, "Wrapped", 5), Output);
	}

	[Fact]
	public void Leaderboards_FriendsAreRankedAmongThemselves()
	{
		StartUp();
		// Only Pal is listed as a friend, so Other and Stranger must drop out of the friends view.
		File.WriteAllText(Psn("friends.txt"), "Pal\n");
		Board("alltime", Code(0), 300, "Pal", 100, "Other", 500, "Stranger", 200, "Tester");
		game.ActivateLeaderboard(game.mAllGameTypes[0]);
		// The first two presses reach All Time (Worldwide) as in the first test, and the output is
		// cleared so that only the third press's view is checked.
		Run("wait 1", "press RightBracket", "wait 1", "press RightBracket", "wait 1");
		ClearOutput();
		Run("press RightBracket", "wait 1");
		Assert.Contains("label LeaderboardTitle: All Time (Friends)\n" , Output);
		// Among Pal and the player, Pal's 300 ranks first and the player's 200 second, even though
		// Stranger's 500 is higher on the worldwide board.
		Assert.Contains(Row(1, "Pal", 300) + Row(2, "Tester", 200), Output);
		Assert.DoesNotContain("Stranger", Output);
	}

	[Fact]
	public void Offline_StatusSubmitFailureAndLeaderboardError()
	{
		StartUp(offline: true);
		Assert.Equal(false, Platform.IsSignedIn());
		Assert.Contains("label GameStatus_msg: Not signed in to PSN. Version: 1.01", Output);
		RoundToGameOver();
		// Submitting the score at game over fails and shows the reason in place of a rank.
		Assert.Contains("label RankLabel: Failed to submit score:\nNot signed in to PSN.", Output);
		Run("click LeaderboardBtn", "wait 1.5");
		Assert.Contains("label DialogTitle: Error\nlabel DialogMsg: Sorry, there was an error accessing the leaderboard:\n\nNot signed in to PSN.", Output);
		// On an error the dialog is shown and the leaderboard screen stays closed.
		Assert.False(NGUIManager.Instance().screen_Leaderboards.gameObject.activeSelf);
	}

	[Fact]
	public void Psn_SignInAndTrophiesPastThresholdsOnce()
	{
		// the trophy table is static: start from a fresh one, then sync a trophy held from before
		typeof(PSNTrophy).GetMethod("PopulateTrophies", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		Directory.CreateDirectory(Psn(string.Empty));
		// Trophy 12 is recorded as held from before, so syncing must not award it again.
		File.WriteAllText(Psn("trophies.txt"), "12\n");
		StartUp();
		Assert.Equal(true, Platform.IsSignedIn());
		Assert.Contains("label GameStatus_msg: Signed in as Tester. Version: 1.01", Output);

		// These stats are expected to pass the threshold of trophy 5 but not that of trophy 6.
		game.mStats.allTimeStats[(int)PlayerStatType.Score] = 150000;
		game.mStats.allTimeStats[(int)PlayerStatType.CloudsTouched] = 3;
		game.mStatsLogic.SaveToDisk(game.mStats, false);
		// Saving twice checks that trophy 5 is awarded only once, since each save re-checks the
		// thresholds.
		game.mStatsLogic.SaveToDisk(game.mStats, false);
		Assert.Single(Regex.Matches(Output, "Calling Award trophy - index: 5\n"));
		Assert.Single(Regex.Matches(Output, "PSN: trophy 5 awarded"));
		Assert.DoesNotContain("index: 6", Output);
		Assert.DoesNotContain("index: 12", Output);
		// The held trophy stays first in the file, and the newly awarded 5 is added after it.
		Assert.Equal(new[] { "12", "5" }, File.ReadAllLines(Psn("trophies.txt")));

		// An index of -1 has no trophy, and the error line checks that a failed award is reported.
		Trophies.AwardTrophy(-1);
		Assert.Contains("Trophy error: 00000004", Output);
	}

	[Fact]
	public void OnlineSave_RoundTripMergesUnlessForced()
	{
		StartUp();
		// A fresh PSN folder holds no online save, so the startup load reports that reason.
		Assert.Contains("Didn't load cloud save. Reason: No online save stored.", Output);
		Dictionary<string, object> data = new Dictionary<string, object>(SaveGame.LocalSaveData());
		data[PlayerStats.STATNAME_LEVEL] = 3;
		// 5000000000 is past the int range, so the round trip has to keep a 64-bit value for the
		// dictionaries to compare equal.
		data["LocalHighscore"] = 5000000000L;
		Dictionary<string, object> loaded = null;
		// The loader runs as a coroutine that sets loaded through its callback, and the half
		// second wait lets it finish.
		Action load = () => { game.StartCoroutine(Platform.DoLoadOnline(k => loaded = SaveGame.KeyListToDictionary(k), null)); Run("wait 0.5"); };
		game.StartCoroutine(Platform.DoSaveOnline(data, false, () => { }, null));
		Run("wait 0.6");
		load();
		Assert.Equal(data, loaded);

		data[PlayerStats.STATNAME_LEVEL] = 2;
		// Saving a lower level without forcing keeps the stored 3.
		game.StartCoroutine(Platform.DoSaveOnline(data, false, () => { }, null));
		Run("wait 0.6");
		load();
		Assert.Equal(3, loaded[PlayerStats.STATNAME_LEVEL]);
		// A forced save replaces the stored value, so the level comes back as 2.
		game.StartCoroutine(Platform.DoSaveOnline(data, true, () => { }, null));
		Run("wait 0.6");
		load();
		Assert.Equal(2, loaded[PlayerStats.STATNAME_LEVEL]);
	}
}
