/*
 * Drives the craft through a round. StartRound resets the per-round state and parents the main
 * camera to the craft. Update then moves the craft on each playing frame and books distance and
 * score into the shared CurrentRoundStats. Die and EndRound stop it by setting mDead, which makes
 * Update and the trigger handler return early. Speed eases toward a target set by the current
 * stage, a running boost and the sun, and steering, jumps and shadow energy act on top of it.
 * CanGrabPowerup decides whether a pickup may be taken and NotifyTouchedPowerup applies it; every
 * stat change goes through the PlayerStats held by GameState, and CleanupRound hands the camera
 * back.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The solar craft. It flies along +x (its transform is turned to face it), speeds up to its region's
/// speed, steers along z, jumps with stored jump pickups and scores distance times the multiplier.
/// A building hit without a shield, or the sun setting, ends the round. Its trigger collider gets the
/// building, cloud and pickup overlaps.
/// </summary>
public class Player : MonoBehaviour
{
	public PlayerHUD hudObj;
	public Transform mShipModel;
	public TrailTwist mTrailTwist;
	public GameObject mShieldObj;
	public ParticleSystem mMagnetEffect;
	public AudioClip mTriLevelupSound;

	public float mStartSpeedPct = 0.6f;		// region 0 speed as a part of the definition's max speed
	public float mStageSpeedStep = 0.1f;	// added per region
	public float mBoostFactor = 1.5f;
	public float mBoostTime = 3.0f;
	public float mJumpSpeed = 120.0f;
	public float mGravity = 240.0f;
	public float mMaxRoll = 35.0f;
	public float mEnergyDrainRate = 0.5f;	// solar energy (0..1) lost per second in shadow
	public float mShieldEventTime = 1.0f;
	public float mScorePerUnit = 1.0f;
	public int mTriPoints = 100;
	public int mMaxJumps = 3;

	[System.NonSerialized] public Vector3 mDesiredVelocity;
	[System.NonSerialized] public Ray mRayToSun;

	private PlayerDefinition mDef;
	private CurrentRoundStats mRoundStats;
	private float mSpeed, mStrafe, mVertSpeed, mGroundY, mLastFrameDist, mScoreFrac;
	private float mLightLevel = 1.0f, mEnergy = 1.0f, mBoostLeft, mShieldEventLeft;
	/// <summary>
	/// mStage stays -1 until the first AdvanceToStage call, so that call credits no cleared region.
	/// </summary>
	private int mStage = -1, mJumps, mRegionCollisions;
	private bool mShielded, mInPortalEvent, mDead, mSteerHintPending, mPhotoMode;
	private InGameScreenshot mScreenshot;
	/// <summary>
	/// These are static, so each hint is offered at most once while the app runs, across rounds and
	/// craft instances.
	/// </summary>
	private static bool sShowedJumpHint, sShowedShadowHint;

	public void InitGameMode(PlayerDefinition def)
	{
		mDef = def;
		// Turning 90° about y points the local forward axis along world +x, the direction Update
		// moves the craft.
		transform.rotation = Quaternion.Euler(0, 90, 0);
		transform.localScale = Vector3.one * def.playerScale;
	}

	public void StartRound(CurrentRoundStats roundStats, PlayerDefinition def)
	{
		GameState game = GameState.Instance();
		mDef = def;
		mRoundStats = roundStats;
		transform.position = game.mPlayerStartPoint.position + Vector3.up * def.floatHeight;
		// The start height becomes the ground level used for landing and by InAir.
		mGroundY = transform.position.y;
		mSpeed = mStrafe = mVertSpeed = mLastFrameDist = mScoreFrac = mBoostLeft = mShieldEventLeft = 0;
		mDesiredVelocity = Vector3.zero;
		mLightLevel = mEnergy = 1.0f;
		mStage = -1;
		mJumps = mRegionCollisions = 0;
		mShielded = mInPortalEvent = mDead = false;
		UpdateShield();

		Transform cam = game.primaryCamera.transform;
		cam.parent = transform;
		cam.localPosition = def.cameraOffset.ToVector();
		cam.localRotation = Quaternion.Euler(def.cameraRotation.ToVector());

		// The steering hint waits for the first playing frame. It is offered only while the
		// all-time RoundsPlayed is 0, and never on portal trips.
		mSteerHintPending = !game.inPortalWorld && !game.returningFromPortalWorld && StatsLogic().GetStat(Stats(), PlayerStatType.RoundsPlayed, true) == 0;
		game.spawnManager.NotifyAbilitiesChanged();
	}

	public void ResetHud()
	{
		hudObj.messageLabel.gameObject.SetActive(false);
		hudObj.portalIndicatorObj.SetActive(false);
		hudObj.multiplierLabel.text = "x" + mRoundStats.multiplier;
		hudObj.multiplierLabel.gameObject.SetActive(true);
		hudObj.regionLabel.gameObject.SetActive(true);
	}

	public void CleanupRound()
	{
		StopAllCoroutines();
		GameState game = GameState.Instance();
		Transform cam = game.primaryCamera.transform;
		// Only a camera still parented to this craft is moved back; a camera already moved
		// elsewhere is left alone.
		if (cam.parent == transform)
		{
			Vector3 pos;
			Quaternion rot;
			game.GetCameraStartCoords(out pos, out rot);
			cam.parent = null;
			cam.position = pos;
			cam.rotation = rot;
		}
	}

	void Update()
	{
		GameState game = GameState.Instance();
		// While paused, only photo mode runs and mLastFrameDist keeps its last value.
		if (game.Paused())
		{
			UpdatePhotoMode();
			return;
		}
		// Cleared before the early return, so a frame that is not played reports no distance.
		mLastFrameDist = 0;
		if (mDead || mDef == null || game.mPlayer != this || game.mCurrentState != CurrentGameState.GS_Playing)
		{
			return;
		}
		if (mSteerHintPending)
		{
			mSteerHintPending = false;
			HintManager.TryHint(HintType.Steer);
		}

		float dt = Time.deltaTime;
		bool sunSet = game.sunPivot.SunIsSet();
		// The target is 0 once the sun has set, otherwise the boosted speed while a boost runs,
		// otherwise the stage speed. Depleted energy then halves it.
		float target = sunSet ? 0 : (mBoostLeft > 0 ? CurrentMaxSpeed_Boosted() : CurrentStageSpeed());
		if (SolarEnergyDepleted())
		{
			target *= 0.5f;
		}
		// Speeds up at acceleration and slows at twice that rate, never passing the target. For
		// example, acceleration 20 at dt 0.05 adds 1 per frame, while braking removes 2.
		mSpeed = (mSpeed < target) ? Mathf.Min(target, mSpeed + mDef.acceleration * dt) : Mathf.Max(target, mSpeed - 2 * mDef.acceleration * dt);

		float steer = RTSInput.GetAxis("Horiz");
		if (steer != 0)
		{
			// Steering against the current drift doubles the acceleration so a turn reverses
			// quickly. The result stays within ±maxStrafeSpeed.
			float accel = (steer * mStrafe < 0) ? mDef.strafeAccel * 2 : mDef.strafeAccel;
			mStrafe = Mathf.Clamp(mStrafe + steer * accel * dt, -mDef.maxStrafeSpeed, mDef.maxStrafeSpeed);
		}
		else
		{
			// Removes a share of the drift each frame. The Min caps that share at 1, so a long
			// frame stops the drift at 0 instead of flipping its sign.
			mStrafe -= mStrafe * Mathf.Min(1.0f, mDef.strafeBrakeFriction * dt);
		}

		// A jump needs a stored pickup and the craft on the ground, so jumps cannot be chained in
		// the air.
		if (cInput.GetKeyDown("Action") && mJumps > 0 && !InAir())
		{
			mJumps--;
			mVertSpeed = mJumpSpeed;
			StatsLogic().UpdateStat(Stats(), PlayerStatType.JumpPowerupsUsed, 1);
		}

		// the craft faces +x, so steering right moves it toward -z
		mDesiredVelocity = new Vector3(mSpeed, mVertSpeed, -mStrafe);
		Vector3 pos = transform.position + mDesiredVelocity * dt;
		// Gravity applies while airborne or rising. On the jump frame InAir is still false, so the
		// mVertSpeed > 0 check lets it start; on the ground the vertical speed stays 0 instead of
		// building up.
		if (InAir() || mVertSpeed > 0)
		{
			mVertSpeed -= mGravity * dt;
		}
		// Landing snaps the craft to ground height and stops its vertical motion.
		if (pos.y <= mGroundY)
		{
			pos.y = mGroundY;
			mVertSpeed = 0;
		}
		transform.position = pos;

		mLastFrameDist = mSpeed * dt;
		mRoundStats.distance += mLastFrameDist;
		// Fractional points carry over between frames. At speed 60, dt 0.02 and multiplier 3, a
		// frame adds 3.6, books 3 points and keeps 0.6.
		mScoreFrac += mLastFrameDist * mScorePerUnit * mRoundStats.multiplier;
		long points = (long)mScoreFrac;
		mRoundStats.score += points;
		mScoreFrac -= points;

		// Full right drift (mStrafe = maxStrafeSpeed) rolls the model by -mMaxRoll, and the trail
		// twists by the same angle.
		float roll = -mStrafe / mDef.maxStrafeSpeed * mMaxRoll;
		mShipModel.localRotation = Quaternion.Euler(0, 0, roll);
		mTrailTwist.twistValue = roll;

		// Energy drains at mEnergyDrainRate per second whenever the light level is below 1 and
		// refills at 1 per second in full light, always staying within 0..1.
		mEnergy = (mLightLevel < 1.0f) ? Mathf.Max(0, mEnergy - mEnergyDrainRate * dt) : Mathf.Min(1.0f, mEnergy + dt);
		mBoostLeft -= dt;
		mShieldEventLeft -= dt;

		// Sunset ends the round only once the craft has slowed to a stop, and never during a
		// portal event.
		if (sunSet && mSpeed <= 0 && !mInPortalEvent)
		{
			Die("The sun has set.");
		}
	}

	// Photo mode while paused: Screenshot toggles it, MouseZoom zooms, Horiz/Vert turn around the craft.
	void UpdatePhotoMode()
	{
		if (cInput.GetKeyDown("Screenshot"))
		{
			// The InGameScreenshot component is found on, or added to, the main camera the first
			// time, then kept for later toggles.
			if (!mScreenshot)
			{
				GameObject cam = GameState.Instance().primaryCamera;
				mScreenshot = cam.GetComponent<InGameScreenshot>();
				if (!mScreenshot)
				{
					mScreenshot = cam.AddComponent<InGameScreenshot>();
				}
			}
			SetPhotoMode(!mPhotoMode);
		}
		if (mPhotoMode)
		{
			mScreenshot.Zoom(RTSInput.GetAxis("MouseZoom") * 100.0f);
			mScreenshot.HorizontalRotation(RTSInput.GetAxis("Horiz") * 90.0f);
			mScreenshot.VerticalRotation(RTSInput.GetAxis("Vert") * 90.0f);
		}
	}

	void SetPhotoMode(bool on)
	{
		mPhotoMode = on;
		Debug.Log("Photo mode " + (on ? "on" : "off"));
		if (on)
		{
			mScreenshot.Init();
		}
		else
		{
			mScreenshot.Close();
		}
	}

	public void SetPaused(bool paused)
	{
		// Unpausing leaves photo mode, so the screenshot camera is closed before play resumes.
		if (!paused && mPhotoMode)
		{
			SetPhotoMode(false);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (mDead || mRoundStats == null || GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
		{
			return;
		}
		int layer = other.gameObject.layer;
		// A cloud touch is only counted. It is not on the building layer, so it returns at the
		// next check.
		if (layer == GameState.LAYER_CLOUDS)
		{
			StatsLogic().UpdateStat(Stats(), PlayerStatType.CloudsTouched, 1);
		}
		// Building hits are ignored during a portal event and during the grace time after a shield
		// breaks.
		if (layer != GameState.LAYER_BUILDINGS || InShieldOrPortalEvent)
		{
			return;
		}
		// Counted before the shield check, so even a shielded hit spoils the region's no-collision
		// stat.
		mRegionCollisions++;
		if (mShielded)
		{
			mShielded = false;
			// Starts the grace window read by InShieldOrPortalEvent, so building overlaps in the
			// next mShieldEventTime seconds are ignored.
			mShieldEventLeft = mShieldEventTime;
			UpdateShield();
			StatsLogic().UpdateStat(Stats(), PlayerStatType.ShieldsUsed, 1);
			GameState.Instance().sunPivot.GlancedBuilding();
			return;
		}
		Die("You crashed.");
	}

	// The death path: the round ends, then the game-over screen is told why (it submits the score).
	void Die(string deathMessage)
	{
		// Setting mDead first makes Update and OnTriggerEnter ignore anything that arrives while
		// the game reacts to the death.
		mDead = true;
		GameState.Instance().NotifyPlayerDied();
		NGUIManager.Instance().screen_GameOver.NotifyRoundFinished(deathMessage);
	}

	public void EndRound()
	{
		// Sets mDead as well, so the craft stops whether or not Die ran first.
		mDead = true;
		mSpeed = mLastFrameDist = 0;
		mDesiredVelocity = Vector3.zero;
		// Score is a record stat in PlayerStats, so this keeps the higher of this round's score
		// and the stored value.
		StatsLogic().UpdateStat(Stats(), PlayerStatType.Score, (int)Score());
		StatsLogic().UpdateStat(Stats(), PlayerStatType.DistanceTraveled, (int)Distance());
		SaveGame.SetLong(SaveKeys.LocalHighscore, BestScore());
		PlayFX(GameState.Instance().mAudio_GameOver);
	}

	public bool CanGrabPowerup(Powerup.PowerupType type)
	{
		if (mDead || mRoundStats == null)
		{
			return false;
		}
		// Coin, boost, pain and any other type can always be taken. A shield is refused while
		// shielded, a jump at mMaxJumps stored jumps, and a warp during a portal event.
		switch (type)
		{
		case Powerup.PowerupType.PT_Shield:
			return !mShielded;
		case Powerup.PowerupType.PT_Jump:
			return mJumps < mMaxJumps;
		case Powerup.PowerupType.PT_RegionWarp:
			return !mInPortalEvent;
		}
		return true;
	}

	public void NotifyTouchedPowerup(Powerup.PowerupType type, AudioClip sound)
	{
		PlayFX(sound);
		PlayerStats logic = StatsLogic();
		PlayerCurrentStats stats = Stats();
		switch (type)
		{
		case Powerup.PowerupType.PT_Coin:
			// The multiplier rises before the bonus is worked out. From x2, a coin makes it x3 and
			// gives 100 × 3 = 300 points, counted both as extra points and as score.
			mRoundStats.multiplier++;
			mRoundStats.currentRoundMaxMultiplier = Mathf.Max(mRoundStats.currentRoundMaxMultiplier, mRoundStats.multiplier);
			long points = mTriPoints * mRoundStats.multiplier;
			mRoundStats.extraPoints += points;
			mRoundStats.score += points;
			mRoundStats.coinsCollected++;
			logic.UpdateStat(stats, PlayerStatType.CoinsCollected, 1);
			logic.UpdateStat(stats, PlayerStatType.MultiplierReached, mRoundStats.multiplier);
			if (InAir())
			{
				logic.UpdateStat(stats, PlayerStatType.CoinsCollected_InAir, 1);
			}
			hudObj.multiplierLabel.text = "x" + mRoundStats.multiplier;
			break;
		case Powerup.PowerupType.PT_Boost:
			mBoostLeft = mBoostTime;
			GameState.Instance().sunPivot.GotSpeedBoost();
			logic.UpdateStat(stats, PlayerStatType.SpeedBoosts_Collected, 1);
			break;
		case Powerup.PowerupType.PT_Pain:
			GameState.Instance().sunPivot.HitPainPowerup();
			break;
		case Powerup.PowerupType.PT_RegionWarp:
			Powerup_RandomSpawner.lastTimeUsedRegionWarp = Time.time;
			GameState.Instance().spawnManager.WarpPlayerThroughRegion();
			break;
		case Powerup.PowerupType.PT_Shield:
			mShielded = true;
			UpdateShield();
			break;
		case Powerup.PowerupType.PT_Jump:
			mJumps++;
			if (!sShowedJumpHint)
			{
				sShowedJumpHint = true;
				HintManager.TryHint(HintType.Jump);
			}
			break;
		}
	}

	public void TriggerMagnetEffect()
	{
		mMagnetEffect.Play();
	}

	public void NotifyEnteringPortal()
	{
		mInPortalEvent = true;
		StatsLogic().UpdateStat(Stats(), PlayerStatType.UserPortalsUsed, 1);
	}

	public bool InShieldOrPortalEvent
	{
		// mInPortalEvent is cleared only by StartRound, so after entering a portal this stays true
		// for the rest of the round.
		get { return mInPortalEvent || mShieldEventLeft > 0; }
	}

	public float CurrentLightLevel
	{
		set
		{
			mLightLevel = value;
			// Only partial shade (strictly between 0 and 1) offers the cloud hint, and not after
			// death. Any value below 1, 0 included, drains energy in Update.
			if (value > 0 && value < 1.0f && !sShowedShadowHint && !mDead)
			{
				sShowedShadowHint = true;
				HintManager.TryHint(HintType.AvoidClouds);
			}
		}
	}

	public bool SolarEnergyDepleted()
	{
		return mEnergy <= 0;
	}

	public void AdvanceToStage(int stage)
	{
		// The first call of a round (mStage -1) and any call that does not move forward only set
		// the stage. A move to a higher stage credits the region just left.
		if (mStage >= 0 && stage > mStage)
		{
			PlayerStats logic = StatsLogic();
			PlayerCurrentStats stats = Stats();
			logic.UpdateStat(stats, PlayerStatType.RegionsCleared, 1);
			if (mRegionCollisions == 0)
			{
				logic.UpdateStat(stats, PlayerStatType.Regions_NoCollisions, 1);
			}
			if (GameState.Instance().IsApocalypseMode())
			{
				logic.UpdateStat(stats, PlayerStatType.RegionsCleared_Apocalypse, 1);
			}
		}
		mStage = stage;
		mRegionCollisions = 0;
		// Shown 1-based, so stage 0 reads Region 1.
		hudObj.regionLabel.text = "Region " + (stage + 1);
	}

	public void SetPlayerMessage(string msg, float length, GameStatusType type, bool arg3)
	{
		hudObj.messageLabel.text = msg;
		hudObj.messageLabel.gameObject.SetActive(true);
		// The coroutine is started by name so that StopCoroutine by name can cancel an earlier
		// timer. Each new message therefore stays up for its full length.
		StopCoroutine("HideMessage");
		StartCoroutine("HideMessage", length);
	}

	IEnumerator HideMessage(float length)
	{
		yield return new WaitForSeconds(length);
		hudObj.messageLabel.gameObject.SetActive(false);
	}

	public void UpdateTimeFactor(float factor)
	{
		// Multiplies the current scale, so factors compound: 0.5 applied twice gives 0.25 of the
		// starting scale.
		Time.timeScale *= factor;
		Debug.Log("Time factor: " + Time.timeScale);
	}

	void UpdateShield()
	{
		mShieldObj.SetActive(mShielded);
	}

	void PlayFX(AudioClip clip)
	{
		if (clip)
		{
			MusicGenerator().PlayOneShotFX(clip, Camera.main.audio, 1.0f);
		}
	}

	bool InAir()
	{
		// The 0.01 margin keeps a craft resting at mGroundY from counting as airborne.
		return transform.position.y > mGroundY + 0.01f;
	}

	public float CurrentStageSpeed()
	{
		// Each stage adds mStageSpeedStep of the max speed, capped at the max. With maxSpeed 100,
		// stage 2 gives 100 × (0.6 + 0.2) = 80, and stage 5 would give 110 but is cut to 100.
		// Before the first stage (-1), stage 0 is used.
		return Mathf.Min(mDef.maxSpeed, mDef.maxSpeed * (mStartSpeedPct + mStageSpeedStep * Mathf.Max(mStage, 0)));
	}

	public float CurrentMaxSpeed_Boosted()
	{
		// This is not capped, so a boost can pass maxSpeed: 80 × 1.5 = 120.
		return CurrentStageSpeed() * mBoostFactor;
	}

	public int GetStartMultiplier()
	{
		int multiplier = 1;
		// Walks the ItemID values from StartingMultiplier1 to StartingMultiplier5 in enum order,
		// adding 1 to the base of 1 for each unlocked one, so all five give x6. An item missing
		// from the unlock table counts as unlocked.
		for (ItemID item = ItemID.StartingMultiplier1; item <= ItemID.StartingMultiplier5; item++)
		{
			if (StatsLogic().IsItemUnlocked(Stats(), item))
			{
				multiplier++;
			}
		}
		return multiplier;
	}

	// Equals Score() when this round set (or tied) the record.
	public long BestScore() { return System.Math.Max(SaveGame.GetLong(SaveKeys.LocalHighscore, 0), Score()); }
	public long Score() { return mRoundStats.score; }
	public long ExtraPoints() { return mRoundStats.extraPoints; }
	public int LastRoundCoinsCollected() { return mRoundStats.coinsCollected; }
	public int LastRoundMaxMultiplier() { return mRoundStats.currentRoundMaxMultiplier; }
	public float Distance() { return mRoundStats.distance; }
	public float LastFrameDist() { return mLastFrameDist; }
	public int Stage() { return mStage; }
	public PlayerCurrentStats Stats() { return GameState.Instance().mStats; }
	public PlayerStats StatsLogic() { return GameState.Instance().mStatsLogic; }
	public MusicGenerator MusicGenerator() { return GameState.Instance().mMusicGenerator; }
}
