using UnityEngine;

/// <summary>
/// Music by game state (menu, round, game over) that swells as the sun sinks, and one-shot effects, all
/// at the option volumes. Needs an AudioSource on its object.
/// </summary>
public class MusicGenerator : MonoBehaviour
{
	public AudioClip mMenuMusic;
	public AudioClip mRoundMusic;
	public AudioClip mGameOverMusic;

	private AudioSource mSource;
	private float mSunsetPct = 0.0f;

	public void Init()
	{
		mSource = gameObject.GetComponent<AudioSource>();
		mSource.loop = true;
		SetGameState(GameState.Instance().mCurrentState);
	}

	public void SetGameState(CurrentGameState state)
	{
		if (state == CurrentGameState.GS_LaunchScreen)
		{
			PlayMusic(mMenuMusic);
		}
		else if (state == CurrentGameState.GS_GameOver)
		{
			PlayMusic(mGameOverMusic);
		}
	}

	public void StartRound()
	{
		mSunsetPct = 0.0f;
		mSource.clip = null;
		PlayMusic(mRoundMusic);
	}

	public void NotifySunAngle(float angle)
	{
		mSunsetPct = Mathf.Clamp(GameState.Instance().GetRotationPct(), 0, 1);
		UpdateVolume();
	}

	public void PlayOneShotFX(AudioClip clip, AudioSource source, float volume)
	{
		source.PlayOneShot(clip, volume * GameState.Instance().mOptions.mSfXVolume);
	}

	public void StopAll()
	{
		mSource.Stop();
		mSource.clip = null;
	}

	void PlayMusic(AudioClip clip)
	{
		if (mSource.clip == clip)
		{
			return;
		}
		mSource.clip = clip;
		UpdateVolume();
		mSource.Play();
	}

	void UpdateVolume()
	{
		mSource.volume = GameState.Instance().mOptions.mMusicVolume * Mathf.Lerp(0.6f, 1.0f, mSunsetPct);
	}
}
