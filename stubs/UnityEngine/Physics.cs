// Stand-in for the Unity 4 engine's physics: raycasts and trigger events on collider bounds (no dynamics).
using System.Collections.Generic;
namespace UnityEngine
{
	public struct RaycastHit
	{
		/// <summary>
		/// Only the collider is filled in here; Unity's RaycastHit also gives the point, normal and
		/// distance.
		/// </summary>
		public Collider collider;
	}

	public static class Physics
	{
		static HashSet<(Collider, Collider)> sTouching = new HashSet<(Collider, Collider)>();

		static bool Live(Collider c) => !c.mDestroyed && c.enabled && c.mGo.activeInHierarchy;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = default;
			Ray ray = new Ray(origin, direction);
			float best = distance;
			foreach (Collider c in EngineLoop.sColliders)
			{
				if (!Live(c) || c.isTrigger || (layerMask & (1 << c.mGo.layer)) == 0) continue;
				// Hits are tested against the collider's axis-aligned bounds, not its real shape
				// as in Unity.
				Bounds b = c.bounds;
				if (b.Contains(origin) || !b.IntersectRay(ray, out float d) || d > best) continue;
				best = d;
				hitInfo = new RaycastHit { collider = c };
			}
			return hitInfo.collider != null;
		}

		internal static void CheckTriggers()
		{
			var live = new List<Collider>(); var bounds = new List<Bounds>();
			foreach (Collider c in EngineLoop.sColliders) if (Live(c)) { live.Add(c); bounds.Add(c.bounds); }
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < live.Count; i++)
			{
				// No Rigidbody is needed here, unlike Unity, where trigger messages need one on
				// one of the two objects.
				if (!live[i].isTrigger) continue;
				for (int j = 0; j < live.Count; j++)
				{
					if (j == i || (live[j].isTrigger && j < i) || live[j].mGo == live[i].mGo || !bounds[i].Intersects(bounds[j])) continue;
					var key = live[i].mId < live[j].mId ? (live[i], live[j]) : (live[j], live[i]);
					if (now.Add(key) && !sTouching.Contains(key)) Enter(key, "OnTriggerEnter");
				}
			}
			foreach (var key in sTouching)
				if (!now.Contains(key) && Live(key.Item1) && Live(key.Item2)) Enter(key, "OnTriggerExit");
			sTouching = now;
		}
		static void Enter((Collider a, Collider b) k, string msg)
		{
			if (Live(k.a) && Live(k.b)) EngineLoop.SendTo(k.a.mGo, msg, k.b);
			if (Live(k.a) && Live(k.b)) EngineLoop.SendTo(k.b.mGo, msg, k.a);
		}
		internal static void Reset() => sTouching.Clear();
	}
}
