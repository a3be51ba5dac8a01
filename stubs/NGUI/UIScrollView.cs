// Stand-in for NGUI's UIScrollView: nothing scrolls here, so resetting the position does nothing.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public void ResetPosition()
	{
	}
}
