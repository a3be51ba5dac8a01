// Stand-in for NGUI's UIKeyNavigation: the objects selected by the arrow actions.
using UnityEngine;

public class UIKeyNavigation : MonoBehaviour
{
	public GameObject onUp;
	public GameObject onDown;
	public GameObject onLeft;
	public GameObject onRight;
}
