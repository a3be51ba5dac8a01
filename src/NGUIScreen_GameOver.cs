/*
 * Drives the end-of-round screen. OnEnable starts DoEndGameSequence once for each entry into the
 * game-over state. That sequence fills and animates the score and stats, runs the objectives and
 * ability hints, saves player progress, and finally wires up the play-again and home buttons.
 * Score submission runs separately: NotifyRoundFinished starts a platform upload whose callbacks
 * report progress and the daily rank through SetRankLabelText. lastGameState is written in
 * OnDisable and read in OnEnable, so the sequence does not replay when the screen is merely
 * re-shown during the same game-over.
 */
using UnityEngine;
using System.Collections;
using System.Text;

public class NGUIScreen_GameOver : NGUIScreen_Base
{
	int nDeathTipIndex = 0;
	public NGUIScreen_ObjectivesPanel objectivesPanel;
	
	public UILabel scoreLabel;
	
	bool initialized = false;
	bool showingPlayerScreen = false;
	/// <summary>
	/// Kept per instance, so the objectives hint appears at most once for the life of this
	/// component.
	/// </summary>
	bool showedObjectivesHint = false;
	
	public bool submittedScore = false;
	public bool shouldCalculateRank = false;

	public GameObject runInfoParent;
	public GameObject configureShipBtn;
	public GameObject playAgainBtn;
	public GameObject leaderboardBtn;
	
	public UILabel rankLabel;
	public UILabel countdownLabel;
	
	public UILabel endGameRunStatsLabel;
	public UILabel endGameEpitaph;
	
	bool showPlayAgain = false; // used to indicate if we want to show the play again button in the CURRENT gamemode

	/// <summary>
	/// Starts uninitialized, so the first enable in GS_GameOver always runs the end-of-round
	/// sequence.
	/// </summary>
	CurrentGameState lastGameState = CurrentGameState.GS_Unititialized;

	string[] endGameStats;
	int endGameStatsIndex = 0;
	
	public override void OnEnable ()
	{
		base.OnEnable ();
		
		GameState game = GameState.Instance();
		CurrentGameState currentState = game ? game.mCurrentState : NGUIManager.Instance().mCurrentState;
		if(currentState != CurrentGameState.GS_GameOver)
		{
			return;
		}
		
		StopCoroutine("CalculateRankDelayed");
		
		// The leaderboard handler is added with += only once, because re-enabling would otherwise
		// stack duplicate handlers and open the leaderboard several times per click.
		if(!initialized)
		{
			initialized = true;
			
			UIEventListener.Get(leaderboardBtn).onClick += onClickGameOver_GotoLeaderboards;
		}

		leaderboardBtn.SetActive(game && game.currentMasterWorldInfo != null && game.currentMasterWorldInfo.hasLeaderboards);
		
		// OnDisable stores whatever state is current at that moment. If the screen was hidden
		// while still in game-over, lastGameState already equals GS_GameOver and nothing replays.
		// The sequence runs again only after a different state has been recorded.
		bool needsRoundFinish = lastGameState != currentState;
		if(needsRoundFinish 
		   && currentState == CurrentGameState.GS_GameOver)
		{
			lastGameState = currentState;
			
			StartCoroutine("DoEndGameSequence");
			if(game)
			{
				// relay if needed.
				game.BetweenRoundRelayCheck();
			}
		}

	}

	void Update()
	{
		string countdownText = string.Empty;
		bool countdowningDown = NGUIScreen_Leaderboards.GetCountdownText(out countdownText);
		if(countdowningDown)
		{
			countdownLabel.text = "World Reset: " + countdownText;
		}
		else
		{
			countdownLabel.text = string.Empty;
		}
	}
	
	void OnPlayerPanelDismissed()
	{
		showingPlayerScreen = false;
	}
	
	public override void OnDisable ()
	{
		base.OnDisable ();
		
		GameState game = GameState.Instance();
		if(game)
		{
			lastGameState = game.mCurrentState;
		}
		
		// Stops the endless stats-cycling loop that DoEndGameSequence started by name;
		// StopCoroutine(string) only stops coroutines started with a string.
		StopCoroutine("DoStatsLabelUpdates");
		
		showPlayAgain = false;
	}
	
	void onClickGameOver_PlayAgain(GameObject obj)
	{
		if(Game())
		{
			Game().NotifyPlayerRestart();
		}
	}
	
	void onClick_Main(GameObject obj)
	{
		if(Game())
		{
			Game().GotoLaunchScreen(true);
		}
	}

	public void SetRankLabelText(string text, bool instant=false)
	{
		// StartCoroutine cannot run on an inactive GameObject, so the text is set directly when
		// the screen is hidden or when the caller asks for no animation.
		if(instant || gameObject.activeInHierarchy == false)
		{
			rankLabel.text = text;
		}
		else
		{
			StartCoroutine(DoSetRankLableText(text));
		}
	}

	IEnumerator DoSetRankLableText(string text)
	{
		// The OnClick message lets components on the label react as if clicked; the text swap
		// follows 0.25 s later.
		rankLabel.gameObject.SendMessage("OnClick");

		yield return new WaitForSeconds(0.25f);
		rankLabel.text = text;
	}

	void ScoreSubmitted()
	{
		submittedScore = true;
		if(Debug.isDebugBuild)
		{
			Debug.Log("Score submitted successfully. Calulating rank next...");
		}
	}
	
	void ScoreFailed(string reason)
	{
		SetRankLabelText("Score submission error!");
		shouldCalculateRank = false;
		Debug.Log("Score submission error: " + reason);
	}


	void OnScoreUpload()
	{
		SetRankLabelText("Submitted Score. Calculating Rank...");
	}

	void OnRankCalculated(int rank)
	{
		// Only positive ranks are shown; zero or a negative value is reported as a calculation
		// error.
		if(rank > 0)
		{
			SetRankLabelText("Daily Rank: " + rank);
		}
		else
		{
			SetRankLabelText("Error Calculating Rank.");
		}
	}

	void OnScoreUploadFailed(string reason)
	{
		Debug.Log("Failed to submit score! Reason:\n" + reason);
		SetRankLabelText("Failed to submit score:\n" + reason);
	}

	public void NotifyRoundFinished(string deathMessage)
	{
		submittedScore = false;
		shouldCalculateRank = false;
		
		endGameEpitaph.text = deathMessage;
		
		var game = Game();
		// Submission needs an initialized platform and the game's approval; a GameState must exist
		// here.
		bool shouldSubmitDaily = Platform.IsInitialized() && game.ShouldSubmitHighscore();
		if(shouldSubmitDaily)
		{
			SetRankLabelText("Submitting Score...", true);

			// Started on the GameState object rather than this screen, so the upload keeps running
			// if this screen is disabled. Its three callbacks update the rank label on upload, on
			// rank and on failure.
			Game().StartCoroutine(Platform.SubmitScore(game.currentMasterWorldInfo, game.mPlayer.Score(), OnScoreUpload, OnRankCalculated, OnScoreUploadFailed));
		}
		else
		{
			SetRankLabelText(string.Empty, true);
		}
	}
	
	public void NotifySubmittedScore()
	{
		submittedScore = true;
	}
	
	public void CalulateRankFailed(string message)
	{
		SetRankLabelText(message);
	}
	
	
	public IEnumerator DoObjectivesHint()
	{
		Player player = ThePlayer();
		// Example: a level-1 player with 2 rounds played sees the hint; with only 1 round played,
		// or at level 2 and above, it is skipped.
		int roundsPlayed = (int) player.StatsLogic().GetStat( player.Stats(), PlayerStatType.RoundsPlayed, true);
		if(player.Stats().Level > 1 || showedObjectivesHint || roundsPlayed < 2)
		{
			yield break;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		GameObject highlightObj = objectivesPanel.objectivesCenterObj;

		NGUIManager.Instance().DoScreenHighlight(highlightObj, StringManager.GetString("explain_tasks", true), true, 0.6f);
		showedObjectivesHint = true;
		
		// Holds DoEndGameSequence until the highlight is dismissed, so later steps do not overlap
		// it.
		while(NGUIManager.isShowingHighlight)
		{
			yield return null;
		}
	}
	
	IEnumerator DoAssignAbilitiesHint()
	{
		configureShipBtn.SetActive(false); // hide momentarily.
		
		yield return new WaitForSeconds(0.75f);

		configureShipBtn.SetActive(true); // bring it back
		NGUIManager.Instance().DoScreenHighlight( configureShipBtn, "Select the \"Configure Ship\" button to assign the Magnet ability.", false, 0.5f);
		// Only the Configure Ship button can be selected until OnClickGameOver_PlayerScreen
		// releases the lock.
		NGUIManager.Instance().LockSelectionToButton(configureShipBtn);
		while(NGUIManager.isShowingHighlight)
		{
			yield return null;
		}
	}
	
	void OnClickGameOver_PlayerScreen()
	{
		showingPlayerScreen = true;
		
		// The highlight is ended only when a HUD instance exists, the same condition under which
		// the objectives hint is shown; the selection lock is always released.
		if(RaceTheSunHUD.Instance())
		{
			NGUIManager.Instance().EndScreenHighlight();
		}
		
		NGUIManager.Instance().UnlockButtonSelection();
	}
	
	void onClickGameOver_GotoLeaderboards(GameObject obj)
	{
		Game().ActivateLeaderboard(Game().currentMasterWorldInfo);
	}
	
	void onClickGameOver_Share(GameObject obj)
	{
		NGUIManager.ActivateCodeEvent("ActivateShareScreen");
	}
	
	public void UpdateRoundStatsScreen(GameState game)
	{
		Player player = game ? game.mPlayer : null;
		long score = player ? player.Score() : 12121212;
		long personalHighscore = player ? player.BestScore() : 0;
		
		NGUIManager.UpdateLabel("ScoreLabel", string.Empty + score.ToString("n0"));
		
		StartCoroutine(DoScoreCountUp(0.0f, 2.0f, score));
		
		
		if(player)
		{
			endGameStats = new string[5];
			endGameStats[0] = "Regions Cleared: " + (GameState.Instance().spawnManager.CurrentStage()).ToString("n0");
			endGameStats[1] = "Tris Collected: " + player.LastRoundCoinsCollected().ToString("n0");
			endGameStats[2] = "Tri Points:" + (player.ExtraPoints()).ToString("n0");
			endGameStats[3] = "Max Multiplier: " + (player.LastRoundMaxMultiplier()).ToString("n0");
			endGameStats[4] = "Distance Traveled: " + ((int)player.Distance()).ToString("n0");
			
			string personalHighText;
			// A round counts as a new highscore when the score equals the stored best, e.g. score
			// 5,000 and best 5,000 fires the highscore animation.
			if(personalHighscore == score)
			{
				personalHighText = "NEW HIGHSCORE";
				NGUIManager.ActivateCodeEvent("DoHighscoreAnim");
			}
			else
			{
				personalHighText = "(Your Best: " + personalHighscore.ToString("n0") + ")";
			}
			
			NGUIManager.UpdateLabel("HighscoreLabel", string.Empty + personalHighText);
		}
		else
		{
			endGameStats = new string[4];
			endGameStats[0] = "Tris Collected: 15454";
			endGameStats[1] = "Tri Points: 115,151,515";
			endGameStats[2] = "Max Multiplier: 15";
			endGameStats[3] = "Distance Traveled: 151,351,884";
			
			
		}
		

	}
	
	/// <summary>
	/// Linear interpolation with t clamped to [0,1]; from 0 to 1,000, t 0.25 gives 250 and t 1.3
	/// gives 1,000.
	/// </summary>
	private double lerpDouble(double from , double to, double t)
	{
		if(t < 0.0)
		{
			return from;
		}
		else if(t > 1.0)
		{
			return to;
		}
		else
		{
			return (to - from) * t + from;		
		}
	}
	
	IEnumerator DoScoreCountUp(float delay, float duration, long score)
	{
		yield return new WaitForSeconds(delay);
		
		UILabel label = scoreLabel.GetComponent<UILabel>();
		label.text = "0";
		
		float timeLeft = duration;
		// Example: with duration 2 and a 0.5 s frame, timeLeft becomes 1.5 and t 0.25, so a 1,000
		// score shows 250. On the last frame t passes 1 and the full score is shown. A zero
		// duration skips the loop.
		while(timeLeft > 0.0f)
		{
			timeLeft -= Time.deltaTime;
			
			long scoreVal = (long) lerpDouble(0.0, score, (duration-timeLeft)/duration );
			label.text = scoreVal.ToString("n0");
			
			yield return null;
		}
		
		label.text = score.ToString("n0");
	}
	
	IEnumerator DoStatsLabelUpdates()
	{
		// The index is incremented before the first display, so with five lines the order is 1, 2,
		// 3, 4, 0, 1 and so on.
		endGameStatsIndex = 0;
		
		if(endGameRunStatsLabel == null)
		{
			Debug.Log("Couldn't find end game stats label!");
			yield break;
		}
		
		// Nothing in this class sets endGameStats back to null, so this loops until OnDisable
		// stops it. Each line stays 3.25 s: 0.25 s after the OnClick message, then 3 s.
		while(endGameStats != null)
		{
			endGameStatsIndex++;
			endGameStatsIndex = endGameStatsIndex % endGameStats.Length;
			
			endGameRunStatsLabel.gameObject.SendMessage("OnClick");
			yield return new WaitForSeconds(0.25f);
			endGameRunStatsLabel.text = endGameStats[endGameStatsIndex];
			
			yield return new WaitForSeconds(3.0f);
		}
	}
	
	IEnumerator DoEndGameSequence()
	{

		configureShipBtn.SetActive(false);

		NGUIManager.ActivateCodeEvent("DeathScreen_Left_Activate");
		UpdateRoundStatsScreen(Game());
		StartCoroutine("DoStatsLabelUpdates"); // cycle through round stats
		
		yield return new WaitForSeconds(1.0f);
		Player player = ThePlayer();
		NGUIManager.ActivateCodeEvent("DeathScreen_Right_Activate");
		
		nDeathTipIndex++;
		SaveGame.SetInt(SaveKeys.DeathTipIndex, nDeathTipIndex); // keeps track of the different messages
		

		if(RaceTheSunHUD.Instance())
		{
			yield return StartCoroutine(DoObjectivesHint());
		}
		

		if(player != null)
		{
			// Level is read before and after the objectives, so the ability hint fires only on the
			// round that crosses level 5 (4 to 5, not 5 to 6).
			int beginLevel = player.Stats().Level;
			// Objectives are fixed, then completed with their animation, then swapped, and only
			// then is progress saved with the resulting level.
			player.StatsLogic().EndRoundFixObjectives(player.Stats());
			yield return StartCoroutine(objectivesPanel.DoCompleteObjectives());
			objectivesPanel.DoSwapObjectives();
			int currentLevel = player.Stats().Level;
			player.StatsLogic().SaveToDisk(player.Stats(), true);
			
			objectivesPanel.UpdateConfigureShipBtnVis();
			
			if(currentLevel >= 5 && beginLevel < 5)
			{
				yield return StartCoroutine(DoAssignAbilitiesHint());
			}
			
			objectivesPanel.UpdateSelectedAbilities(player);
		}
		else
		{
			configureShipBtn.SetActive(true);
			
			SetRankLabelText("Current Rank: #9");
		}
		
		ActivatePlayAgainBtn();
	}
	
	public void ActivatePlayAgainBtn()
	{
		NGUIManager.ActivateCodeEvent("DeathScreen_RestartBtn_Activate");
		
		// GameObject.Find returns only active objects, so this depends on the activation event
		// above having shown the button.
		GameObject playAgainButton = GameObject.Find("PlayAgainBtn");
		if(playAgainButton)
		{
			// Assigned with = rather than +=, so repeated calls replace the handler instead of
			// stacking it.
			UIEventListener.Get(playAgainButton).onClick = onClickGameOver_PlayAgain;
			showPlayAgain = true;
			
			// Focus is left alone while the player screen or a highlight is showing, so the
			// current selection is not taken over.
			if(showingPlayerScreen == false && NGUIManager.isShowingHighlight == false)
			{
				NGUIManager.SetSelectedObject(playAgainButton);
			}
		}
		
		GameState game = Game();
		if(game)
		{
			leaderboardBtn.SetActive(game.currentMasterWorldInfo != null && game.currentMasterWorldInfo.hasLeaderboards);
		}
		
		UIEventListener.Get(GameObject.Find("HomeBtn")).onClick = onClick_Main;
	}
	
	public override GameObject GetDefaultSelectedButton()
	{
		if(showPlayAgain)
		{
			return playAgainBtn;
		}

		return null;
	}
}
