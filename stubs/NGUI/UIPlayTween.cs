// Stand-in for NGUI's UIPlayTween: receives the OnClick that would start its tweens; nothing animates here.
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	void OnClick()
	{
	}
}
