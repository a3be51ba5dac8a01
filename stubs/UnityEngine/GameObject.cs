// Stand-in for the Unity 4 engine's GameObject (components, activation, tags, lookups, messages).
using System;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> mComps = new List<Component>();
		internal Transform mTransform = new Transform();
		internal bool mSelf = true, mPrefab;
		/// <summary>
		/// Any string is accepted here, whereas in Unity assigning a tag that is not defined in the
		/// tag manager throws.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) { mName = name; mTransform.mGo = this; mComps.Add(mTransform); EngineLoop.sObjects.Add(this); }
		public static GameObject CreatePrefab(string name) => new GameObject(name) { mPrefab = true };

		public Transform transform => mTransform;
		public GameObject gameObject => this;
		public bool activeSelf => mSelf;
		public bool activeInHierarchy => !mDestroyed && Live;
		internal bool Live => mSelf && (mTransform.mParent == null ? !mPrefab : mTransform.mParent.mGo.Live);
		internal bool ActiveChain => mSelf && (mTransform.mParent == null || mTransform.mParent.mGo.ActiveChain);
		public void SetActive(bool value) { if (mSelf == value) return; mSelf = value; EngineLoop.Refresh(this); }

		public Collider collider => GetComponent<Collider>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Renderer renderer => GetComponent<Renderer>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGo = this; mComps.Add(c);
			if (c is Collider col) EngineLoop.sColliders.Add(col);
			if (c is MonoBehaviour mb) { EngineLoop.sBehaviours.Add(mb); EngineLoop.RefreshBehaviour(mb); }
			return c;
		}

		public Component GetComponent(Type t) => mComps.FirstOrDefault(c => !c.mDestroyed && t.IsInstanceOfType(c));
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public Component GetComponent(string type) => mComps.FirstOrDefault(c => !c.mDestroyed && c.GetType().Name == type);
		public T[] GetComponents<T>() where T : Component => mComps.OfType<T>().Where(c => !c.mDestroyed).ToArray();
		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !ActiveChain) yield break;
			yield return this;
			foreach (Transform ch in mTransform.mChildren.ToArray())
				if (includeInactive || ch.mGo.mSelf) foreach (GameObject g in ch.mGo.Tree(includeInactive)) yield return g;
		}
		public T GetComponentInChildren<T>() where T : Component => Tree(false).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

		void Message(string kind, IEnumerable<GameObject> to, string name, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (GameObject g in to.ToList()) any |= EngineLoop.SendTo(g, name, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError(kind + " " + name + " has no receiver!");
		}
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = 0) => Message("SendMessage", new[] { this }, methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Message("BroadcastMessage", Tree(false), methodName, null, options);

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject g in EngineLoop.sObjects)
			{
				if (!g.activeInHierarchy || g.mName != path[^1]) continue;
				Transform t = g.mTransform; int i = path.Length - 1;
				while (i > 0 && t.mParent != null && t.mParent.mGo.mName == path[i - 1]) { t = t.mParent; i--; }
				if (i == 0 && (name[0] != '/' || t.mParent == null)) return g;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		/// <summary>
		/// An undefined tag just yields an empty array here, whereas Unity throws for a tag that is
		/// not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.sObjects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
	}
}
