// Stand-in for NGUI's UIGrid: lays the active children out in a column, ordered by name.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellHeight = 200f;

	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		foreach (Transform t in transform)
		{
			if (t.gameObject && t.gameObject.activeSelf)
				list.Add(t);
		}
		list.Sort((a, b) => string.CompareOrdinal(a.gameObject.name, b.gameObject.name));
		for (int i = 0; i < list.Count; i++)
			list[i].localPosition = new Vector3(0f, -i * cellHeight, 0f);
	}
}
