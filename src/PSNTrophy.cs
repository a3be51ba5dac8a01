/*
 * Awards platform trophies once a game statistic reaches a threshold. Init must run first: it
 * builds the static trophy table and subscribes the trophy-info and error handlers, and until then
 * unlock calls return early. TryUnlockTrophies checks each table entry of the given stat type
 * against the reported value, while the trophy-info handler copies each trophy's unlocked state
 * from the platform's cached data back into the table.
 */
using UnityEngine;
using Sony.NP;
public class PSNTrophy
{
	public PSNTrophy()
	{
	}
	
	private static PSNTrophy[] AllTrophies;
	
	/// <summary>
	/// Position in the platform's trophy list; it also has to equal this entry's slot in
	/// AllTrophies, because the info handler indexes the table by trophy id.
	/// </summary>
	private int trophyIndex;
	public PSNTrophyType StatType;
	public long UnlockValue;
	private bool Unlocked;
	private static bool init = false;
	
	private bool TryUnlockTrophy(long comparVal){
		if(!init){return false;}
		bool rtn = false;
		// Awards when the value reaches the threshold; for example, a Score of 250000 awards index
		// 5 (100000) but not 6 (1000000) or 7 (5000000).
		if(!this.Unlocked && comparVal >= this.UnlockValue) {
			Debug.Log("Calling Award trophy - index: "+trophyIndex);
			ErrorCode result = Trophies.AwardTrophy(trophyIndex);
			if (result == ErrorCode.OK)
			{
				rtn = true; 
			}
			else
			{
				Debug.LogError("Error calling AwardTrophy: " + result.ToString() );
			}
		}
		return rtn;
	}
	
	public static void TryUnlockTrophies(PSNTrophyType type, long value){
		if(!init){Debug.Log("Trophies not Initialized! Back out"); return;}
		foreach(PSNTrophy p in AllTrophies){
			if(p.StatType == type){
				bool isUnlock = p.TryUnlockTrophy(value);
				if(isUnlock){
					Debug.Log("Trophy Should Unlock!");
				}
			}
		}
	}

	
	
	public static void Init(){
		// The guard makes repeat calls no-ops, so the handlers are subscribed only once.
		if(!init){
			init = true;
			Debug.Log("Populating PSN Trophies...");
			PopulateTrophies();
			Trophies.OnGotTrophyInfo += Trophies_OnGotTrophyInfo;
			Trophies.OnTrophyError += Trophies_OnTrophyError;
		}
	}
	
	private static void PopulateTrophies(){
		// Entry order matches trophyIndex 0 to 12; the first entry leaves StatType and trophyIndex
		// at their defaults.
		AllTrophies = new PSNTrophy[]{
			new PSNTrophy(){ UnlockValue = 3 },
			new PSNTrophy(){ UnlockValue = 10, trophyIndex = 1 },
			new PSNTrophy(){ UnlockValue = 15, trophyIndex = 2 },
			new PSNTrophy(){ UnlockValue = 20, trophyIndex = 3 },
			new PSNTrophy(){ UnlockValue = 25, trophyIndex = 4 },
			new PSNTrophy(){ StatType = PSNTrophyType.Score, UnlockValue = 100000, trophyIndex = 5},
			new PSNTrophy(){ StatType = PSNTrophyType.Score, UnlockValue = 1000000, trophyIndex = 6},
			new PSNTrophy(){ StatType = PSNTrophyType.Score, UnlockValue = 5000000, trophyIndex = 7},
			new PSNTrophy(){ StatType = PSNTrophyType.Apoc_Regions, UnlockValue = 4, trophyIndex = 8},
			new PSNTrophy(){ StatType = PSNTrophyType.Perfect_Regions, UnlockValue = 3, trophyIndex = 9},
			new PSNTrophy(){ StatType = PSNTrophyType.Perfect_Regions, UnlockValue = 6, trophyIndex = 10},
			new PSNTrophy(){ StatType = PSNTrophyType.Tris_In_Air, UnlockValue = 50, trophyIndex = 11},
			new PSNTrophy(){ StatType = PSNTrophyType.Clouds, UnlockValue = 1, trophyIndex = 12},
		};
	}
	
	public static void Trophies_OnGotTrophyInfo(Sony.NP.Messages.PluginMessage msg)
	{
		Debug.Log("OnGotTrophyInfo");
		
		foreach (Trophies.TrophyData trophy in Trophies.GetCachedTrophyData())
		{
			if (trophy.unlocked)
			{
				ErrorCode result = Trophies.AwardTrophy(trophy.trophyId);
				if (result != ErrorCode.OK)
				{
					Debug.LogError("Error calling AwardTrophy: " + result.ToString() );
				}
			}
			// Refreshes the flag so later threshold checks skip trophies the platform already
			// reports as unlocked.
			AllTrophies[trophy.trophyId ].Unlocked = trophy.unlocked;
		}
	}
	
	private static void Trophies_OnTrophyError(Sony.NP.Messages.PluginMessage msg)
	{
		ResultCode result;
		result = new ResultCode();
		Trophies.GetLastError(out result);
		if (result.lastError != ErrorCode.OK)
		{
			// Shows the platform error code as eight uppercase hex digits.
			string formattedValue = result.lastErrorSCE.ToString("X8");
			Debug.Log("Trophy error: " + formattedValue);
		}
	}
}
