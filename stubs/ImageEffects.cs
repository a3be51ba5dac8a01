// Stand-in for the Unity standard assets' image effect scripts (FastBloom, GlobalFog); they draw nothing.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
}

public class GlobalFog : MonoBehaviour
{
	public Color globalFogColor;
}
