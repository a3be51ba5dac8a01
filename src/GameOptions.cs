using UnityEngine;

/// <summary>
/// User options; the volumes are 0..1 and saved x100 by GameState.SerializeOptions.
/// </summary>
[System.Serializable]
public class GameOptions
{
	public float mMusicVolume = 1.0f;
	public float mSfXVolume = 1.0f;
}
