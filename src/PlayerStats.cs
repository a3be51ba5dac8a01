/*
 * Keeps a PlayerCurrentStats in step with the save data. InitializeStats loads the objectives
 * table on first use and reads every value back from SaveGame. UpdateStat raises or adds to a stat
 * and advances each objective slot that tracks it. SaveToDisk writes the values back and reports
 * them to the platform. Objective rows are held in five parallel arrays indexed by table row, and
 * level ups or a full reset tell the spawn manager that abilities may have changed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Progression rules: stats per round and for all time, level and XP, three objective slots drawn from
/// the objectives table, unlocks by level and the abilities they give. The data lives in PlayerCurrentStats.
/// A slot holds an ever-growing sequence number; its objective is row (number % rows) of the table, so a
/// later objective always has the greater number (the save merge keeps the greater one).
/// </summary>
[System.Serializable]
public class PlayerStats
{
	public const string STATNAME_LEVEL = "player_level";
	public const string STATNAME_XP_TO_NEXT_LEVEL = "player_xp_to_next_level";
	public const string STATNAME_OBJECTIVE_SLOT = "objective_slot";
	public const string STATNAME_OBJECTIVE_PROGRESS = "objective_progress";
	public const string STATNAME_PREFIX = "stat_";
	public const int NUM_OBJECTIVES = 3;

	// rows: stat target round|total xp description
	public string mObjectivesFile = "./Assets/Resources/Objectives.txt";
	// XP needed to go from level i+1 to level i+2; the last level is mXpPerLevel.Length + 1.
	public int[] mXpPerLevel;
	/// <summary>
	/// This array runs parallel to mUnlockLevels: item i unlocks at level mUnlockLevels[i].
	/// </summary>
	public ItemID[] mUnlockItems;
	public int[] mUnlockLevels;

	/// <summary>
	/// Filled by LoadObjectives, so every objective lookup needs InitializeStats to have run first.
	/// </summary>
	[System.NonSerialized] PlayerStatType[] mObjStat;
	[System.NonSerialized] int[] mObjTarget;
	[System.NonSerialized] bool[] mObjPerRound;
	[System.NonSerialized] int[] mObjXp;
	[System.NonSerialized] string[] mObjText;

	static bool IsRecordStat(PlayerStatType type)
	{
		// These two keep the highest value in UpdateStat; every other stat is summed.
		return type == PlayerStatType.Score || type == PlayerStatType.MultiplierReached;
	}

	void LoadObjectives()
	{
		List<string[]> rows = new List<string[]>();
		foreach (string line in File.ReadAllLines(mObjectivesFile))
		{
			// Blank lines and lines starting with # are skipped.
			if (line.Trim().Length > 0 && !line.StartsWith("#"))
			{
				// Splitting into at most five parts lets the description keep its spaces. For
				// example, "CoinsCollected 10 round 50 Grab ten coins" gives the description "Grab
				// ten coins".
				rows.Add(line.Trim().Split(new char[] { ' ' }, 5));
			}
		}
		mObjStat = new PlayerStatType[rows.Count];
		mObjTarget = new int[rows.Count];
		mObjPerRound = new bool[rows.Count];
		mObjXp = new int[rows.Count];
		mObjText = new string[rows.Count];
		for (int i = 0; i < rows.Count; i++)
		{
			// The stat name must be a PlayerStatType member and the numbers must be integers, or
			// parsing throws. Any third field other than "round" makes the objective cumulative.
			mObjStat[i] = (PlayerStatType)System.Enum.Parse(typeof(PlayerStatType), rows[i][0]);
			mObjTarget[i] = int.Parse(rows[i][1]);
			mObjPerRound[i] = rows[i][2] == "round";
			mObjXp[i] = int.Parse(rows[i][3]);
			mObjText[i] = rows[i][4];
		}
	}

	int Objective(PlayerCurrentStats stats, int slot)
	{
		// With 7 rows, slot number 9 maps to row 2.
		return stats.objectiveSlots[slot] % mObjStat.Length;
	}

	public void RegisterSaveKeys(List<SaveKeySignature> keys)
	{
		keys.Add(new SaveKeySignature() { key = STATNAME_LEVEL, defaultVal = 1, updateType = SaveUpdateType.Greater });
		// the merge takes it from the copy with the higher level; on equal levels the local one stays
		keys.Add(new SaveKeySignature() { key = STATNAME_XP_TO_NEXT_LEVEL, defaultVal = mXpPerLevel[0] });
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			// The default slot numbers are 0, 1 and 2, so the first three table rows are the first
			// objectives.
			keys.Add(new SaveKeySignature() { key = STATNAME_OBJECTIVE_SLOT + i, defaultVal = i, updateType = SaveUpdateType.Greater });
			keys.Add(new SaveKeySignature() { key = STATNAME_OBJECTIVE_PROGRESS + i, defaultVal = 0, updateType = SaveUpdateType.Greater });
		}
		foreach (PlayerStatType type in System.Enum.GetValues(typeof(PlayerStatType)))
		{
			if (type != PlayerStatType.Undefined)
			{
				// Undefined gets no save key, yet InitializeStats still reads it back with the
				// default 0.
				keys.Add(new SaveKeySignature() { key = STATNAME_PREFIX + type, defaultVal = 0, updateType = SaveUpdateType.Greater });
			}
		}
	}

	public void InitializeStats(PlayerCurrentStats stats)
	{
		if (mObjStat == null)
		{
			LoadObjectives();
		}
		stats.Level = SaveGame.GetInt(STATNAME_LEVEL, 1);
		stats.XpToNextLevel = SaveGame.GetInt(STATNAME_XP_TO_NEXT_LEVEL, mXpPerLevel[0]);
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			stats.objectiveSlots[i] = SaveGame.GetInt(STATNAME_OBJECTIVE_SLOT + i, i);
			stats.objectiveProgress[i] = SaveGame.GetInt(STATNAME_OBJECTIVE_PROGRESS + i, 0);
			// Done flags are not saved. A loaded objective that has reached its target still shows
			// through IsObjectiveComplete.
			stats.objectiveDone[i] = false;
		}
		foreach (PlayerStatType type in System.Enum.GetValues(typeof(PlayerStatType)))
		{
			// Read as int, so all-time values pass through the int range here and in SaveToDisk.
			stats.allTimeStats[(int)type] = SaveGame.GetInt(STATNAME_PREFIX + type, 0);
		}
		System.Array.Clear(stats.roundStats, 0, stats.roundStats.Length);
		Debug.Log("Player level " + stats.Level + ", " + stats.XpToNextLevel + " XP to next level");
	}

	public void SaveToDisk(PlayerCurrentStats stats, bool saveOnline)
	{
		SaveGame.SetInt(STATNAME_LEVEL, stats.Level);
		SaveGame.SetInt(STATNAME_XP_TO_NEXT_LEVEL, stats.XpToNextLevel);
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			SaveGame.SetInt(STATNAME_OBJECTIVE_SLOT + i, stats.objectiveSlots[i]);
			SaveGame.SetInt(STATNAME_OBJECTIVE_PROGRESS + i, stats.objectiveProgress[i]);
		}
		// Checked once. The stats and the level are sent to the platform only when one is
		// registered and ready, with achievement unlocking on.
		bool report = Platform.IsInitialized();
		foreach (PlayerStatType type in System.Enum.GetValues(typeof(PlayerStatType)))
		{
			if (type != PlayerStatType.Undefined)
			{
				SaveGame.SetInt(STATNAME_PREFIX + type, (int)stats.allTimeStats[(int)type]);
				if (report)
				{
					Platform.SetStat(type.ToString(), (int)stats.allTimeStats[(int)type], true);
				}
			}
		}
		if (report)
		{
			Platform.SetStat(STATNAME_LEVEL, stats.Level, true);
		}
		SaveGame.Save(false, saveOnline, false);
	}

	public void ResetAllStats(PlayerCurrentStats stats)
	{
		SaveGame.ResetKeys();
		InitializeStats(stats);
		AbilitiesChanged();
	}

	public void ResetRound(PlayerCurrentStats stats)
	{
		System.Array.Clear(stats.roundStats, 0, stats.roundStats.Length);
		// a one-run objective starts again each run
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			// Cumulative objectives, and one-run objectives already completed, keep their
			// progress.
			if (mObjPerRound[Objective(stats, i)] && !IsObjectiveComplete(stats, i))
			{
				stats.objectiveProgress[i] = 0;
			}
		}
	}

	/// <summary>
	/// Record stats (best score, multiplier ...) keep the highest value given; the others add it up.
	/// </summary>
	public void UpdateStat(PlayerCurrentStats stats, PlayerStatType type, int amount)
	{
		int t = (int)type;
		bool record = IsRecordStat(type);
		if (record)
		{
			stats.roundStats[t] = System.Math.Max(stats.roundStats[t], amount);
			stats.allTimeStats[t] = System.Math.Max(stats.allTimeStats[t], amount);
		}
		else
		{
			stats.roundStats[t] += amount;
			stats.allTimeStats[t] += amount;
		}
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			int o = Objective(stats, i);
			if (mObjStat[o] == type && !stats.objectiveDone[i])
			{
				// Record and one-run objectives follow the best round value, while cumulative ones
				// add the amount. A one-run target of 10 coins reads 4 after four coins this run,
				// whatever came before, while a total target adds each coin. A done slot stops
				// moving.
				stats.objectiveProgress[i] = (record || mObjPerRound[o]) ? System.Math.Max(stats.objectiveProgress[i], (int)stats.roundStats[t]) : stats.objectiveProgress[i] + amount;
			}
		}
	}

	public long GetStat(PlayerCurrentStats stats, PlayerStatType type, bool allTime)
	{
		return allTime ? stats.allTimeStats[(int)type] : stats.roundStats[(int)type];
	}

	public void EndRoundFixObjectives(PlayerCurrentStats stats)
	{
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			// Caps any progress that overshot its target, so the saved value never exceeds it.
			stats.objectiveProgress[i] = Mathf.Min(stats.objectiveProgress[i], mObjTarget[Objective(stats, i)]);
		}
	}

	public bool IsObjectiveComplete(PlayerCurrentStats stats, int slot)
	{
		// Compares progress rather than the done flag, so this is true as soon as the target is
		// met, before CompleteObjective runs.
		return stats.objectiveProgress[slot] >= mObjTarget[Objective(stats, slot)];
	}

	public string GetObjectiveText(PlayerCurrentStats stats, int slot)
	{
		int o = Objective(stats, slot);
		return mObjText[o] + " (" + Mathf.Min(stats.objectiveProgress[slot], mObjTarget[o]) + "/" + mObjTarget[o] + ")";
	}

	/// <summary>
	/// Marks a finished objective done and grants its XP; returns the XP.
	/// </summary>
	public int CompleteObjective(PlayerCurrentStats stats, int slot)
	{
		// The done flag freezes the slot in UpdateStat and marks it for replacement by
		// SwapCompletedObjectives.
		stats.objectiveDone[slot] = true;
		int xp = mObjXp[Objective(stats, slot)];
		AddXP(stats, xp);
		return xp;
	}

	public void SwapCompletedObjectives(PlayerCurrentStats stats)
	{
		for (int i = 0; i < NUM_OBJECTIVES; i++)
		{
			if (stats.objectiveDone[i])
			{
				// The new number is one above the highest current slot and is recomputed for each
				// slot, so two swaps in one call differ. For example, slots 3, 4, 5 with the first
				// and third done become 6, 4, 7.
				int next = 0;
				foreach (int s in stats.objectiveSlots)
				{
					next = Mathf.Max(next, s + 1);
				}
				stats.objectiveSlots[i] = next;
				stats.objectiveProgress[i] = 0;
				stats.objectiveDone[i] = false;
			}
		}
	}

	public void ForceObjectiveFinish(PlayerCurrentStats stats, int index)
	{
		// A negative index picks the first slot not yet complete, and the loop stops once one is
		// found. If every slot is complete, nothing changes.
		for (int i = 0; index < 0 && i < NUM_OBJECTIVES; i++)
		{
			if (!IsObjectiveComplete(stats, i))
			{
				index = i;
			}
		}
		if (index >= 0)
		{
			stats.objectiveProgress[index] = mObjTarget[Objective(stats, index)];
		}
	}

	public void ForceLevelUp(PlayerCurrentStats stats)
	{
		AddXP(stats, stats.XpToNextLevel);
	}

	public int MaxLevel()
	{
		return mXpPerLevel.Length + 1;
	}

	public void AddXP(PlayerCurrentStats stats, int xp)
	{
		// At the top level, further XP is ignored.
		if (stats.Level >= MaxLevel())
		{
			return;
		}
		stats.XpToNextLevel -= xp;
		while (stats.XpToNextLevel <= 0 && stats.Level < MaxLevel())
		{
			stats.Level++;
			// Leftover XP carries into the next level, and at the last level the counter becomes
			// 0. With mXpPerLevel {100, 200}, the max level is 3. From level 1 with 100 to go,
			// adding 250 leaves -150, so the craft reaches level 2 and adds 200 for 50 to go.
			// Adding 60 more reaches level 3 with 0.
			stats.XpToNextLevel = stats.Level < MaxLevel() ? stats.XpToNextLevel + mXpPerLevel[stats.Level - 1] : 0;
			Debug.Log("Level up: " + stats.Level);
			AbilitiesChanged();
		}
	}

	public bool IsItemUnlocked(PlayerCurrentStats stats, ItemID item)
	{
		int idx = System.Array.IndexOf(mUnlockItems, item);
		// An item not in the unlock table counts as unlocked.
		return idx < 0 || stats.Level >= mUnlockLevels[idx];
	}

	/// <summary>
	/// An ability is active once unlocked, until its upgrade (Magnet2 for Magnet) is unlocked.
	/// </summary>
	public bool IsAbilityActive(PlayerCurrentStats stats, ItemID item)
	{
		// Unlike IsItemUnlocked, this requires the item to be listed in the unlock table.
		return System.Array.IndexOf(mUnlockItems, item) >= 0 && IsItemUnlocked(stats, item)
			&& !(item == ItemID.Ability_Magnet && IsItemUnlocked(stats, ItemID.Ability_Magnet2));
	}

	public string GetActiveAbilities(PlayerCurrentStats stats)
	{
		string names = string.Empty;
		foreach (ItemID item in mUnlockItems)
		{
			if (item.ToString().StartsWith("Ability_") && IsAbilityActive(stats, item))
			{
				// Substring(8) drops the "Ability_" prefix. Names are joined with commas, and the
				// result is empty when none is active.
				names += (names.Length > 0 ? ", " : string.Empty) + item.ToString().Substring(8);
			}
		}
		return names;
	}

	public string GetUnlocksAtLevel(int level)
	{
		string names = string.Empty;
		for (int i = 0; i < mUnlockItems.Length; i++)
		{
			if (mUnlockLevels[i] == level)
			{
				// Underscores in the item names become spaces.
				names += (names.Length > 0 ? ", " : string.Empty) + mUnlockItems[i].ToString().Replace('_', ' ');
			}
		}
		return names;
	}

	void AbilitiesChanged()
	{
		GameState game = GameState.Instance();
		// Unity's bool test skips the notice when GameState or its spawn manager does not exist.
		if (game && game.spawnManager)
		{
			game.spawnManager.NotifyAbilitiesChanged();
		}
	}
}
