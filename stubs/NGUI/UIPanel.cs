// Stand-in for NGUI's UIPanel: holds the panel alpha.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value; }
	}
}
