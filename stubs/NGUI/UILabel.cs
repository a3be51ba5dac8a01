// Stand-in for NGUI's UILabel: drawing is a line `label <object name>: <text>` when it shows and when its text changes while shown.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	[SerializeField] string mText = "";
	bool mShown;

	public string text
	{
		get { return mText; }
		set
		{
			if (mText == value)
				return;
			mText = value;
			if (mShown)
				Draw();
		}
	}

	void OnEnable()
	{
		mShown = true;
		if (!string.IsNullOrEmpty(mText))
			Draw();
	}

	void OnDisable()
	{
		mShown = false;
	}

	void Draw()
	{
		Debug.Log("label " + gameObject.name + ": " + mText);
	}
}
