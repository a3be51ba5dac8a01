// Stand-in for NGUI's UICamera: the selected object, clicked by "MenuAction" and moved along UIKeyNavigation by the arrow actions.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Controller,
	}

	public static bool disableInput;
	public static ControlScheme currentScheme { get; set; }
	public static GameObject selectedObject { get; set; }

	public static bool inputHasFocus
	{
		get { return selectedObject != null && selectedObject.GetComponent<UIInput>() != null; }
	}

	// Sends an event (e.g. "OnClick") to an active object, as NGUI does for the object under the pointer.
	public static void Notify(GameObject go, string funcName)
	{
		if (!go || !go.activeInHierarchy)
			return;
		go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}

	void Update()
	{
		if (disableInput)
			return;
		GameObject sel = selectedObject;
		if (cInput.GetKeyDown("MenuAction"))
		{
			Notify(sel, "OnClick");
			return;
		}
		UIKeyNavigation nav = sel ? sel.GetComponent<UIKeyNavigation>() : null;
		if (nav == null)
			return;
		GameObject next = cInput.GetKeyDown("Left") ? nav.onLeft : cInput.GetKeyDown("Right") ? nav.onRight
			: cInput.GetKeyDown("Up") ? nav.onUp : cInput.GetKeyDown("Down") ? nav.onDown : null;
		if (next && next.activeInHierarchy)
			selectedObject = next;
	}
}
