/*
 * Keeps a UILabel's text set to the localized string for key, refreshing on enable and on each
 * StringManager reload.
 */
using UnityEngine;

public class Localizer : MonoBehaviour
{
	UILabel label;

	public string key = string.Empty;

	void Awake()
	{
		label = GetComponent<UILabel>();

		StringManager.OnLoadStrings += OnLanguageChanged;
	}

	void OnDestroy()
	{
		// Matches the Awake subscription so the static event keeps no destroyed component.
		StringManager.OnLoadStrings -= OnLanguageChanged;
	}

	void OnEnable()
	{
		OnLanguageChanged();
	}

	void OnLanguageChanged()
	{
		if (key != null && key.Length > 0)
		{
			string txt = StringManager.GetString(key, false);
			// A null lookup leaves the current text.
			if (txt != null)
			{
				label.text = txt;
			}
		}
	}
}
