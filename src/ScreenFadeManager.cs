/*
 * Draws a full-screen tint in the current screen color each GUI pass, and deactivates itself when
 * that color is transparent.
 */
using UnityEngine;

public class ScreenFadeManager : MonoBehaviour {
	void OnGUI()
	{
		Color c = GameState.Instance().sunPivot.GetCurrentScreenColor( GameState.Instance().sunPivot.defaultScreenFadeColor );
		if( c.a != 0f )
		{
			Texture tex = RaceTheSunHUD.Instance().mFadeWhite;
			// The color is restored afterwards so later GUI drawing is not tinted.
			Color origGUIColor = GUI.color;
	        GUI.color = c;
	        GUI.DrawTexture( new Rect(0,0,Screen.width, Screen.height ), tex );
			GUI.color = origGUIColor;
		}
		else // don't show ourself
		{
			gameObject.SetActive( false );
		}
	}
}
