/*
 * Rows are filled from Game()'s stats logic each time the panel is enabled. After a round,
 * DoCompleteObjectives walks the objectives in order and completes each newly finished one. It
 * then runs DoShowLevelup once per level gained, in its own coroutine on Game(), and waits for it.
 * That coroutine waits until the next button is clicked or the level-up screen is hidden
 * elsewhere. The panel itself holds only that click flag; all stats and their rules live in
 * Game().
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The three objective rows, the level line and the active abilities, shown on the game-over screen and in
/// the pause menu. After a round it completes finished objectives, grants their XP and shows the
/// level-up screen for each level gained.
/// </summary>
public class NGUIScreen_ObjectivesPanel : NGUIScreen_Base
{
	public UILabel[] objectiveLabels;
	public UILabel levelLabel;
	public UILabel abilitiesLabel;
	public GameObject objectivesCenterObj;
	public NGUIScreen_Levelup levelupScreen;
	public UILabel levelupLabel;

	private bool mLevelupNextClicked = false;

	public override void OnEnable()
	{
		base.OnEnable();
		// Without a game or its stats, the labels keep whatever text they last had.
		if (Game() && Game().mStats != null)
		{
			UpdateRows();
		}
	}

	void UpdateRows()
	{
		PlayerCurrentStats stats = Game().mStats;
		for (int i = 0; i < objectiveLabels.Length; i++)
		{
			objectiveLabels[i].text = Game().mStatsLogic.GetObjectiveText(stats, i);
		}
		UpdateLevelLabel();
	}

	void UpdateLevelLabel()
	{
		PlayerCurrentStats stats = Game().mStats;
		// For example, level 3 with 120 XP to go reads "Level 3 - 120 XP to next level"; at
		// MaxLevel the tail is dropped and only "Level N" shows.
		levelLabel.text = "Level " + stats.Level + (stats.Level < Game().mStatsLogic.MaxLevel() ? " - " + stats.XpToNextLevel + " XP to next level" : string.Empty);
	}

	public IEnumerator DoCompleteObjectives()
	{
		PlayerStats logic = Game().mStatsLogic;
		PlayerCurrentStats stats = Game().mStats;
		UpdateRows();
		for (int i = 0; i < PlayerStats.NUM_OBJECTIVES; i++)
		{
			// Objectives already done and unfinished ones are both skipped, so the half-second
			// pause is spent only on objectives completed now.
			if (stats.objectiveDone[i] || !logic.IsObjectiveComplete(stats, i))
			{
				continue;
			}
			yield return new WaitForSeconds(0.5f);
			// The level is read before CompleteObjective so the loop below can step up one level
			// at a time. Going from 2 to 4 shows the screens for levels 3 and then 4.
			int level = stats.Level;
			int xp = logic.CompleteObjective(stats, i);
			objectiveLabels[i].text = "COMPLETE! " + logic.GetObjectiveText(stats, i) + " +" + xp + " XP";
			UpdateLevelLabel();
			while (level < stats.Level)
			{
				level++;
				yield return Game().StartCoroutine(DoShowLevelup(level));
			}
		}
	}

	IEnumerator DoShowLevelup(int level)
	{
		string unlocks = Game().mStatsLogic.GetUnlocksAtLevel(level);
		levelupLabel.text = "LEVEL " + level + (unlocks.Length > 0 ? "\nUnlocked: " + unlocks : string.Empty);
		Player player = ThePlayer();
		if (player && player.mTriLevelupSound)
		{
			player.MusicGenerator().PlayOneShotFX(player.mTriLevelupSound, Camera.main.audio, 1.0f);
		}
		mLevelupNextClicked = false;
		// The handler is assigned, not added, so repeated level-ups never stack several click
		// handlers on the button.
		UIEventListener.Get(levelupScreen.nextBtn).onClick = OnLevelupNext;
		levelupScreen.EnableScreen();
		while (!mLevelupNextClicked && levelupScreen.gameObject.activeSelf)
		{
			yield return null;
		}
		// If something else already hid the screen, its exit is not run a second time.
		if (levelupScreen.gameObject.activeSelf)
		{
			levelupScreen.OnScreenExit();
			levelupScreen.gameObject.SetActive(false);
		}
	}

	void OnLevelupNext(GameObject button)
	{
		mLevelupNextClicked = true;
	}

	public void DoSwapObjectives()
	{
		Game().mStatsLogic.SwapCompletedObjectives(Game().mStats);
		UpdateRows();
	}

	public void UpdateConfigureShipBtnVis()
	{
		NGUIManager.Instance().screen_GameOver.configureShipBtn.SetActive(Game().mStatsLogic.IsItemUnlocked(Game().mStats, ItemID.Ability_Magnet));
	}

	public void UpdateSelectedAbilities(Player player)
	{
		string abilities = player.StatsLogic().GetActiveAbilities(player.Stats());
		abilitiesLabel.text = "Abilities: " + (abilities.Length > 0 ? abilities : "none");
	}
}
