// Stand-in for the Unity 4 engine's MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone => true;
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal string mName;
		internal bool mDone;
		internal object mWait;
		internal int mFrame;
		internal float mUntil;
		internal Coroutine mChild;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted, mOnEnabled;
		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCo(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = EngineLoop.FindMethod(GetType(), methodName, value != null);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return EngineLoop.StartCo(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null), methodName);
		}
		public void StopCoroutine(string methodName) { foreach (Coroutine c in EngineLoop.sCoroutines) if (c.mOwner == this && c.mName == methodName) EngineLoop.StopCo(c); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in EngineLoop.sCoroutines) if (c.mOwner == this && c.mRoutine == routine) EngineLoop.StopCo(c); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCo(routine); }
		public void StopAllCoroutines() { foreach (Coroutine c in EngineLoop.sCoroutines) if (c.mOwner == this) EngineLoop.StopCo(c); }

	}
}
