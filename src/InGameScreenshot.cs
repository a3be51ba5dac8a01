/*
 * Free camera for screenshots. Init saves the camera's local pose, aims it at the player and hides
 * the HUD and objectives screen. Zoom and the two rotations then move or orbit it around the
 * player, and Close restores the pose and both screens. Movement is scaled by real elapsed time.
 */
using UnityEngine;

public class InGameScreenshot : MonoBehaviour
{
	Transform CamObj;
	Transform focus;

	float prevTime, deltaTime;
	Vector3 camPos;
	Quaternion camRot;

	void Awake()
	{
		CamObj = transform;
		prevTime = Time.realtimeSinceStartup;
	}

	// Update is called once per frame
	void Update()
	{
		// Real time ignores Time.timeScale, so the step stays nonzero even when game time is
		// paused.
		deltaTime = Time.realtimeSinceStartup - prevTime;
		prevTime = Time.realtimeSinceStartup;
	}

	public void Zoom(float dist)
	{
		CamObj.position += CamObj.forward * dist * deltaTime;
	}

	public void HorizontalRotation(float angle)
	{
		// focus is assigned only in Init, so both rotations need Init to have run first.
		CamObj.RotateAround(focus.position, Vector3.up, angle * deltaTime);
	}

	public void VerticalRotation(float angle)
	{
		CamObj.RotateAround(focus.position, CamObj.right, angle * deltaTime);
	}

	public void Init()
	{
		camPos = CamObj.localPosition;
		camRot = CamObj.localRotation;

		focus = GameState.Instance().mPlayer.transform;
		CamObj.LookAt(focus.position);

		NGUIManager.Instance().gameHUD.gameObject.SetActive(false);
		NGUIManager.Instance().screen_Objectives.gameObject.SetActive(false);
	}

	public void Close()
	{
		CamObj.localPosition = camPos;
		CamObj.localRotation = camRot;

		NGUIManager.Instance().gameHUD.gameObject.SetActive(true);
		NGUIManager.Instance().screen_Objectives.gameObject.SetActive(true);
	}
}
