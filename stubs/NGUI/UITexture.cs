// Stand-in for NGUI's UITexture: holds the texture it would draw.
using UnityEngine;

public class UITexture : MonoBehaviour
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}
