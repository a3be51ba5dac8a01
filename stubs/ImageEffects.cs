// Stand-in for the Unity standard assets' image effect scripts (FastBloom, GlobalFog); they draw nothing.
using UnityEngine;

public class FastBloom : MonoBehaviour
{
}

public class GlobalFog : MonoBehaviour
{
	public Color globalFogColor = new Color(0.5f, 0.5f, 0.5f);
}
