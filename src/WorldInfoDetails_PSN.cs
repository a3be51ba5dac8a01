/*
 * PSN leaderboard names for a world, plus a daily leaderboard index starting at -1.
 */
using UnityEngine;

public class WorldInfoDetails_PSN : PlatformWorldInfoDetails 
{
	
    public int dailyLeaderboardIndex = -1;
	public string dailyLeaderboard;
	public string allTimeLeaderboard;
}
