// Stand-in for NGUI's UIInput: a text box whose value the host's `type` command sets.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set { mValue = value; }
	}
}
