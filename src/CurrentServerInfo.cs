using System;

/// <summary>
/// The day's data from Platform.GetServerInfo: the date code (the daily seed), milliseconds left until
/// the daily reset, today's daily leaderboard index and date, and the portal world if there is one.
/// </summary>
public class CurrentServerInfo
{
	public long dateCode;
	public long dateTimeLeft;
	public int leaderboardIndex;
	public DateTime currentLeaderboardDate;
	public ModWorldData portalWorld;
}
