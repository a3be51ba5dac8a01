using System.Collections.Generic;
using UnityEngine;
using System;

public class RTSInput : MonoBehaviour
{
    public enum JoystickTypes
    {
        X360,
        PS3,
        Vita,
        PS4,
        Unknown
    }

    static int axisCacheLastFrame;
	public static string altHorizAxis = null;
	public static string altVertAxis = null;
	
	struct AxisCacheValue
	{
		public float val;
		public int cacheFrame;
	}
										   
	/// <summary>
	/// Holds one value per axis name per frame so repeated reads in a frame return the same value.
	/// </summary>
	static Dictionary<string, AxisCacheValue> axisCache = new Dictionary<string, AxisCacheValue>();

	public static JoystickTypes GetJoystickType()
	{
		// Always Vita, so only that branch of the switch below is taken.
		return JoystickTypes.Vita;
    }

    static string JoyBtn(int joystickIdx, int btn)
    {
        return "Joystick" + joystickIdx + "Button" + btn;
    }

    static string JoyAxis(int joystickIdx, int axisNum, bool positiveAxis)
    {
        if (positiveAxis)
        {
            return "Joy" + joystickIdx + " Axis " + axisNum + "+";
        }
        return "Joy" + joystickIdx + " Axis " + axisNum + "-";
    }

    /// <summary>
    /// create unity "InputManager" bindings based on the joystick type
    /// </summary>
	public static void InitializeInput()
	{
		// Bindings are rebuilt from scratch; duplicates are allowed because confirm is bound to
		// both MenuAction and Action.
		cInput.ResetInputs();
		cInput.allowDuplicates = true;

		JoystickTypes joystickType = GetJoystickType();
        int player1idx = DeterminePrimaryUserControllerIndex();
		Debug.Log("setting up input bindings for controller " + player1idx);

		string confirmButton = JoyBtn(player1idx, 0);  
		string cancelButton = JoyBtn(player1idx, 1); 
		string pauseButton = JoyBtn(player1idx, 7); 

		// Axis 1 feeds left/right and axis 2 up/down, negative side first.
		string leftaxisN = JoyAxis(player1idx, 1, false); 
		string leftaxisP = JoyAxis(player1idx, 1, true); 
		string upaxisN = JoyAxis(player1idx, 2, false); 
		string upaxisP = JoyAxis(player1idx, 2, true); 

		string pageUp = "None";
		string pageDown = "None";

		//might seem odd to not enable this on OSX, but the OSX driver
		//causes the 360 controller to have different bindings,  but they have
		//to be different because the Windows driver also makes the PS3 controller
		//fall under this as well.
		bool isMac = Application.platform == RuntimePlatform.OSXPlayer
					|| Application.platform == RuntimePlatform.OSXWebPlayer
					|| Application.platform == RuntimePlatform.OSXEditor;

		string upArrow = "UpArrow";
        string downArrow = "DownArrow";
        string leftArrow = "LeftArrow";
        string rightArrow = "RightArrow";

		switch(joystickType)
		{
		case JoystickTypes.X360:
			if (isMac) 
			{
				Debug.Log("configuring 360 controller for Mac...");
				confirmButton = JoyBtn(player1idx, 16);  
				cancelButton  = JoyBtn(player1idx, 17); 
				pauseButton   = JoyBtn(player1idx, 9); 
			}
			else
			{

			}
			break;

		case JoystickTypes.PS3:
			Debug.Log("configuring PS3 controller...");
			confirmButton = JoyBtn(player1idx, 14);  //Joy0Btn14;  
			cancelButton  = JoyBtn(player1idx, 13);  //Joy0Btn13;  
			pauseButton   = JoyBtn(player1idx, 3);    //Joy0Btn3;   
			break;

		case JoystickTypes.PS4:
			break;

		case JoystickTypes.Vita:
			// These arrow bindings use the joystick-agnostic button names, not the player index.
			upArrow = "JoystickButton8";
			rightArrow = "JoystickButton9";
			downArrow = "JoystickButton10";
			leftArrow = "JoystickButton11";
			pageUp = JoyBtn(player1idx, 4);
			pageDown  = JoyBtn(player1idx, 5);
			break;

		case JoystickTypes.Unknown:
			//don't change anything
			break;
		default:
			break;
		}

		//THIS WIPES OUT ANY CUSTOM USER BINDINGS
	    cInput.SetKey("Left", leftArrow, leftaxisN);
		cInput.SetKey("Right", rightArrow, leftaxisP);
		cInput.SetKey("Up", upArrow, upaxisN);
	    cInput.SetKey("Down", downArrow, upaxisP);
	    cInput.SetAxis("Horiz", "Left", "Right");
		cInput.SetAxis("Vert", "Down", "Up");
		
		cInput.SetKey("MouseUp", "Mouse Wheel Up");
        cInput.SetKey("MouseDown", "Mouse Wheel Down");
        cInput.SetAxis("MouseZoom", "MouseDown", "MouseUp");
					
        cInput.SetKey("MenuAction", "Return", confirmButton);
        cInput.SetKey("MenuBack", "None", cancelButton);
        cInput.SetKey("Action", "Space", confirmButton);
        cInput.SetKey("Pause", "None", pauseButton);
        cInput.SetKey("Screenshot", "Slash");

        cInput.SetKey("MenuPageLeft", "LeftBracket", pageUp);
        cInput.SetKey("MenuPageRight", "RightBracket", pageDown);

        //weird hack so we can support both the back button as well as escape
        string menuBack1 = cInput.GetText("MenuBack", 1);
        if (menuBack1 == "Escape")
        {
            Debug.Log("Removing up 'escape' key binding for MenuBack...");
            string menuBack2 = cInput.GetText("MenuBack", 2);
            cInput.ChangeKey("MenuBack", "None", menuBack2);
        }

        //weird hack so we can support both the back button as well as escape
        string pause1 = cInput.GetText("Pause", 1);
        if (pause1 == "Escape")
        {
            Debug.Log("Removing 'escape' key binding for pause...");
            string pause2 = cInput.GetText("Pause", 2);
            cInput.ChangeKey("Pause", "None", pause2);
        }

    }
	

	public static float GetAxis(string axisName)
	{
		// The first read in a frame samples cInput; later reads that frame return the cached
		// value, including the alt axis sum.
		int curFrame = UnityEngine.Time.frameCount;
		if (axisCache.ContainsKey(axisName))
		{
			AxisCacheValue cv = axisCache[axisName];
			if (cv.cacheFrame == curFrame)
			{
				return cv.val;
			}
		}

		float val = cInput.GetAxisRaw(axisName);

		//support an alt rtsinput natural alt input method
		if (axisName == "Horiz" && altHorizAxis != null)
			val = Mathf.Clamp(val + cInput.GetAxisRaw(altHorizAxis),-1f, 1f);
		
		if (axisName == "Vert" && altVertAxis != null)
			val = Mathf.Clamp(val + cInput.GetAxisRaw(altVertAxis),-1f, 1f);
		
		AxisCacheValue newVal = new AxisCacheValue() { val = val, cacheFrame = curFrame };

		if (!axisCache.ContainsKey(axisName))
		{
			axisCache.Add(axisName, newVal);
		}
		else
		{
			axisCache[axisName] = newVal;
		}

		return val;
	}


    /// <summary>
    /// Logs the PSN user id of the current user and returns the
    /// controller index of the primary user, which is always 1.
    /// </summary>
    /// <returns></returns>
    static int DeterminePrimaryUserControllerIndex()
    {
        Debug.Log("CurrentUserID: " + Sony.NP.User.GetCurrentUserId());

        // The returned index is fixed at 1 whatever the logged user is.
        return 1;
    }

}
