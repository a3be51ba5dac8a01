// Stand-in for NGUI's UISlider: holds its value (0..1).
using UnityEngine;

public class UISlider : MonoBehaviour
{
	[SerializeField] float mValue;

	public float value
	{
		get { return mValue; }
		set { mValue = value; }
	}
}
