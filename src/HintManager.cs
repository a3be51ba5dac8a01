/*
 * Maps a hint type to a message and shows it through the player's message display for three
 * seconds. Jump's text comes from StringManager, while the other two texts are fixed.
 */
using UnityEngine;

public enum HintType
{
	Steer,
	Jump,
	AvoidClouds,
}

public class HintManager : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}

	public static void TryHint(HintType type)
	{
		string msg = null;
		switch (type)
		{
			case HintType.Steer:
				msg = "Left/Right To Steer";
				break;

			case HintType.Jump:
				msg = StringManager.GetString("Gameplay_Hint_Jump", true);
				break;

			case HintType.AvoidClouds:
				msg = "Avoid The Shadows!";
				break;
		}

		// msg stays null for an unmatched value, so nothing is shown.
		if (msg != null)
		{
			float length = 3f;
			GameState.Instance().mPlayer.SetPlayerMessage(msg, length, GameStatusType.Normal, false);
		}
	}
}
