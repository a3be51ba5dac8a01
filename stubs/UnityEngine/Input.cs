// Stand-in for the Unity 4 engine's Input: key state set by the host (Input.SetKey), with per-frame edges.
using System.Collections.Generic;
namespace UnityEngine
{
	public static class Input
	{
		static HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>();
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && sHeld.Add(key)) sDown.Add(key);
			if (!down) sHeld.Remove(key);
		}
		public static bool GetKey(KeyCode key) => sHeld.Contains(key);
		public static bool GetKeyDown(KeyCode key) => sDown.Contains(key);
		public static bool anyKeyDown => sDown.Count > 0;
		internal static void EndFrame() { sDown.Clear(); }
		internal static void Reset() { sHeld.Clear(); EndFrame(); }
	}
}
