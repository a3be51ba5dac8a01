using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves spawned objects that carry movement parameters; an instance ends when its object is
/// recycled (which clears the object's moveInstanceParms).
/// </summary>
public class MovementManager
{
	public class MovementInstance
	{
		public SpawnObjectScriptBase obj;
		public Vector3 velocity;
	}

	private static List<MovementInstance> mInstances;

	public static void init()
	{
		mInstances = new List<MovementInstance>(100);
	}

	public static void Cleanup()
	{
		mInstances.Clear();
	}

	public static void UpdateAll()
	{
		float dt = Time.deltaTime;
		for (int i = mInstances.Count - 1; i >= 0; --i)
		{
			MovementInstance m = mInstances[i];
			if (!m.obj || m.obj.moveInstanceParms != m)
			{
				mInstances.RemoveAt(i);
				continue;
			}
			m.obj.myTransform.position += m.velocity * dt;
		}
	}
}
