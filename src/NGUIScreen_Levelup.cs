/*
 * Level-up screen whose default selected button is its next button.
 */
using UnityEngine;

public class NGUIScreen_Levelup : NGUIScreen_Base
{	
	public GameObject nextBtn;
	
	public override GameObject GetDefaultSelectedButton()
	{		
		return nextBtn;
	}
}
