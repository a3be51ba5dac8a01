// Stand-in for the Unity 4 engine's player loop: scene loading, object lifetime, frame steps, messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>
		/// Every frame advances time by exactly this step; in Unity, frame length follows real
		/// time.
		/// </summary>
		public static float frameTime = 1f / 60f;
		internal static List<GameObject> sObjects = new List<GameObject>();
		internal static List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		internal static List<Collider> sColliders = new List<Collider>();
		internal static List<Coroutine> sCoroutines = new List<Coroutine>();
		internal static List<Object> sDestroyQueue = new List<Object>();
		internal static int sLoading;

		public static void LoadScene(Action build)
		{
			sLoading++;
			try { build(); } finally { sLoading--; }
			if (sLoading == 0) foreach (GameObject g in sObjects.ToArray()) if (g.mTransform.mParent == null) Refresh(g);
		}

		public static void Run(float seconds) { for (int i = (int)Math.Round(seconds / frameTime); i > 0; i--) Step(); }

		public static void Step()
		{
			WWW.WaitPending();
			Time.Advance(frameTime);
			foreach (MonoBehaviour b in sBehaviours.ToArray())
				if (!b.mDestroyed && b.mAwoken && !b.mStarted && b.mEnabled && b.mGo.Live) { b.mStarted = true; Call(b, "Start", null); }
			Each("Update");
			foreach (Coroutine c in sCoroutines.ToArray()) if (!c.mDone && Ready(c)) Resume(c);
			// There is no FixedUpdate pass, and triggers are checked once per frame after Update;
			// Unity runs physics and trigger messages in the fixed step before Update.
			Physics.CheckTriggers();
			Each("LateUpdate");
			// OnGUI is called once per frame here; Unity calls it several times a frame, once per
			// GUI event such as layout and repaint.
			Each("OnGUI");
			foreach (Object d in sDestroyQueue.ToArray()) { sDestroyQueue.Remove(d); DestroyNow(d); }
			Input.EndFrame();
			sCoroutines.RemoveAll(c => c.mDone);
			sObjects.RemoveAll(o => o.mDestroyed);
			sBehaviours.RemoveAll(o => o.mDestroyed);
			sColliders.RemoveAll(o => o.mDestroyed);
		}

		static void Each(string method)
		{
			foreach (MonoBehaviour b in sBehaviours.ToArray()) if (!b.mDestroyed && b.mStarted && b.mEnabled && b.mGo.Live) Call(b, method, null);
		}

		public static void Reset()
		{
			foreach (GameObject g in sObjects) { g.mDestroyed = true; foreach (Component c in g.mComps) c.mDestroyed = true; }
			foreach (IList l in new IList[] { sObjects, sBehaviours, sColliders, sCoroutines, sDestroyQueue }) l.Clear();
			sLoading = 0;
			Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); Physics.Reset(); WWW.WaitPending(); Statics.Reset();
		}

		/// <summary>
		/// Only OnApplicationQuit is sent; unlike Unity, nothing is disabled or destroyed
		/// afterwards, so no OnDisable or OnDestroy follows.
		/// </summary>
		public static void Quit() { foreach (MonoBehaviour b in sBehaviours.ToArray()) if (!b.mDestroyed && b.mAwoken && b.mGo.Live) Call(b, "OnApplicationQuit", null); }

		internal static void Refresh(GameObject g)
		{
			if (sLoading > 0 || g.mDestroyed) return;
			foreach (Component c in g.mComps.ToArray()) if (c is MonoBehaviour mb) RefreshBehaviour(mb);
			foreach (Transform t in g.mTransform.mChildren.ToArray()) Refresh(t.mGo);
		}

		internal static void RefreshBehaviour(MonoBehaviour b)
		{
			if (sLoading > 0 || b.mDestroyed) return;
			if (!b.mAwoken && b.mGo.Live) { b.mAwoken = true; Call(b, "Awake", null); if (b.mDestroyed) return; }
			bool live = b.mGo.Live, on = live && b.mEnabled && b.mAwoken;
			if (on != b.mOnEnabled) { b.mOnEnabled = on; Call(b, on ? "OnEnable" : "OnDisable", null); }
			if (!live) b.StopAllCoroutines();
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			else if (o is GameObject g)
			{
				List<GameObject> tree = g.Tree(true).ToList();
				foreach (GameObject x in tree) foreach (Component c in x.mComps.ToArray()) Teardown(c);
				foreach (GameObject x in tree) { x.mDestroyed = true; x.mComps.ForEach(c => c.mDestroyed = true); }
				g.mTransform.mParent?.mChildren.Remove(g.mTransform);
			}
			else if (o is Component c) { Teardown(c); c.mDestroyed = true; c.mGo.mComps.Remove(c); }
			else o.mDestroyed = true;
		}

		static void Teardown(Component c)
		{
			if (!(c is MonoBehaviour b)) return;
			b.StopAllCoroutines();
			if (b.mOnEnabled) { b.mOnEnabled = false; Call(b, "OnDisable", null); }
			if (b.mAwoken) Call(b, "OnDestroy", null);
		}

		internal static List<Object> FindAll(Type type) =>
			sObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.mComps.Prepend<Object>(g)).Where(o => !o.mDestroyed && type.IsInstanceOfType(o)).ToList();

		static Dictionary<(Type, string), MethodInfo[]> sMethods = new Dictionary<(Type, string), MethodInfo[]>();
		internal static MethodInfo FindMethod(Type type, string name, bool hasArg)
		{
			if (!sMethods.TryGetValue((type, name), out MethodInfo[] ms))
			{
				var l = new List<MethodInfo>();
				for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
					l.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
				sMethods[(type, name)] = ms = l.ToArray();
			}
			return ms.FirstOrDefault(m => m.GetParameters().Length == (hasArg ? 1 : 0)) ?? ms.FirstOrDefault();
		}

		internal static bool Call(Component c, string name, object arg)
		{
			MethodInfo m = FindMethod(c.GetType(), name, arg != null);
			if (m == null) return false;
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object r = m.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				if (r is IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			catch (ArgumentException ex) { Debug.LogException(ex); }
			return true;
		}

		internal static bool SendTo(GameObject g, string name, object value)
		{
			bool any = false;
			if (g.activeInHierarchy) foreach (Component c in g.mComps.ToArray()) if (c is MonoBehaviour && !c.mDestroyed) any |= Call(c, name, value);
			return any;
		}

		internal static Coroutine StartCo(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (!owner.mGo.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!"); return null; }
			var c = new Coroutine { mOwner = owner, mRoutine = routine, mName = name };
			sCoroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCo(Coroutine c) { for (; c != null && !c.mDone; c = c.mChild) c.mDone = true; }

		static bool Ready(Coroutine c)
		{
			if (c.mFrame >= Time.frameCount) return false;
			switch (c.mWait)
			{
				case WaitForSeconds _: return Time.time >= c.mUntil;
				case Coroutine k: return k.mDone;
				case WWW w: return w.isDone;
				default: return true;
			}
		}

		static void Resume(Coroutine c)
		{
			bool more = false;
			try { more = c.mRoutine.MoveNext(); } catch (Exception e) { Debug.LogException(e); }
			if (c.mDone) return;
			if (!more)
			{
				c.mDone = true;
				foreach (Coroutine w in sCoroutines.ToArray()) if (w.mWait == c && !w.mDone) Resume(w);
				return;
			}
			object y = c.mRoutine.Current;
			c.mFrame = Time.frameCount; c.mWait = y; c.mChild = null;
			if (y is WaitForSeconds ws) c.mUntil = Time.time + ws.mSeconds;
			else if (y is IEnumerator e) c.mWait = c.mChild = StartCo(c.mOwner, e, null);
		}

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			GameObject src = original as GameObject ?? (original as Component)?.mGo;
			if (src == null) return original.CloneAsset();
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			sLoading++;
			try
			{
				GameObject root = Copy(src, map, pairs);
				root.mName += "(Clone)";
				root.mTransform.localPosition = pos ?? src.mTransform.position;
				root.mTransform.localRotation = rot ?? src.mTransform.rotation;
				foreach (var (a, b) in pairs) Serializer.CopyFields(a, b, map);
			}
			finally { sLoading--; }
			Refresh((GameObject)map[src]);
			return (Object)map[original];
		}

		static GameObject Copy(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(src.mName) { tag = src.tag, layer = src.layer, mSelf = src.mSelf };
			Transform s = src.mTransform, t = g.mTransform;
			map[src] = g; map[s] = t;
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			foreach (Component c in src.mComps)
				if (!(c is Transform) && !c.mDestroyed) { Component n = g.AddComponent(c.GetType()); map[c] = n; pairs.Add((c, n)); }
			foreach (Transform ch in s.mChildren) { Transform k = Copy(ch.mGo, map, pairs).mTransform; k.mParent = t; t.mChildren.Add(k); }
			return g;
		}
	}
}
