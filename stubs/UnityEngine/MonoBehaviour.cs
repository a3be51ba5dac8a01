// Stand-in for the Unity 4 engine's MonoBehaviour, coroutines and yield instructions.
using System.Collections;
namespace UnityEngine
{
	public sealed class WaitForSeconds
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}
	/// <summary>
	/// This class is empty here, whereas Unity's AsyncOperation has isDone and progress.
	/// </summary>
	public class AsyncOperation { }
	public sealed class Coroutine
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
		public void StopAllCoroutines() { foreach (Coroutine c in EngineLoop.sCoroutines) if (c.mOwner == this) EngineLoop.StopCo(c); }
	}
}
