// Stand-in for the cInput input asset: named actions bound to KeyCode names, read through UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	/// <summary>
	/// Read nowhere in this stub, whereas cInput uses it to decide whether one key may be bound to
	/// several actions.
	/// </summary>
	public static bool allowDuplicates;
	static Dictionary<string, string[]> mKeys = new Dictionary<string, string[]>();
	static Dictionary<string, string[]> mAxes = new Dictionary<string, string[]>();

	public static void ResetInputs()
	{
		mKeys.Clear();
		mAxes.Clear();
	}

	public static void SetKey(string action, string primary, string secondary = "None")
	{
		mKeys[action] = new string[] { primary, secondary };
	}

	public static void ChangeKey(string action, string primary, string secondary)
	{
		SetKey(action, primary, secondary);
	}

	public static void SetAxis(string description, string negativeInput, string positiveInput)
	{
		mAxes[description] = new string[] { negativeInput, positiveInput };
	}

	public static string GetText(string action, int input)
	{
		return mKeys[action][input - 1];
	}

	static bool Check(string action, Func<KeyCode, bool> test)
	{
		string[] inputs;
		if (!mKeys.TryGetValue(action, out inputs))
			return false;
		foreach (string s in inputs)
		{
			KeyCode k;
			if (Enum.TryParse(s, out k) && k != KeyCode.None && test(k))
				return true;
		}
		return false;
	}

	public static bool GetKey(string action) { return Check(action, Input.GetKey); }
	public static bool GetKeyDown(string action) { return Check(action, Input.GetKeyDown); }

	public static float GetAxisRaw(string axis)
	{
		string[] a = mAxes[axis];
		return (GetKey(a[1]) ? 1f : 0f) - (GetKey(a[0]) ? 1f : 0f);
	}
}
