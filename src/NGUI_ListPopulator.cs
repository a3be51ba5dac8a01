using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Builds list rows under itself from rowPrefab (kept inactive), one per Hashtable, named by index. Each string-like
/// value goes to the row's child label named after its key; an "OnClick" value becomes the row's click
/// handler, otherwise a click sends rowClickFunction (with the row) to rowClickTarget when one is set.
/// </summary>
public class NGUI_ListPopulator : MonoBehaviour
{
	public GameObject rowPrefab;
	public GameObject rowClickTarget;
	public string rowClickFunction = string.Empty;

	public void SetListData(List<Hashtable> data)
	{
		NGUIManager.DeleteAllChildren(gameObject);

		for (int i = 0; i < data.Count; i++)
		{
			GameObject row = NGUITools.AddChild(gameObject, rowPrefab);
			row.name = i.ToString();

			foreach (DictionaryEntry entry in data[i])
			{
				Transform child = row.transform.Find((string)entry.Key);
				UILabel label = child ? child.GetComponent<UILabel>() : null;
				if (label)
					label.text = entry.Value.ToString();
			}

			if (data[i].ContainsKey("OnClick"))
			{
				UIEventListener.Get(row).onClick = (UIEventListener.VoidDelegate)data[i]["OnClick"];
			}
			else if (rowClickTarget)
			{
				UIEventListener.Get(row).onClick = OnRowClicked;
			}
			// Shown once filled, so each label prints its final text.
			row.SetActive(true);
		}

		GetComponent<UIGrid>().Reposition();

		SetupKeys();
	}

	void OnRowClicked(GameObject row)
	{
		rowClickTarget.SendMessage(rowClickFunction, row);
	}

	// Links the active rows top to bottom for Up/Down navigation.
	public void SetupKeys()
	{
		List<GameObject> rows = new List<GameObject>();
		foreach (Transform child in transform)
		{
			if (child.gameObject.activeSelf)
				rows.Add(child.gameObject);
		}

		for (int i = 0; i < rows.Count; i++)
		{
			UIKeyNavigation nav = rows[i].GetComponent<UIKeyNavigation>();
			if (!nav)
				nav = rows[i].AddComponent<UIKeyNavigation>();
			nav.onUp = i > 0 ? rows[i - 1] : null;
			nav.onDown = i < rows.Count - 1 ? rows[i + 1] : null;
		}
	}
}
