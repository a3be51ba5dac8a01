// Stand-in for the Unity 4 engine's Object, Component and Behaviour base classes (lifetime, null semantics, Instantiate, lookups, messages).
using System;
using System.Linq;
namespace UnityEngine
{
	public class Object
	{
		static int sNextId;
		internal int mId = ++sNextId;
		internal bool mDestroyed;
		internal string mName = "";
		public string name { get => this is Component c ? c.mGo.mName : mName; set { if (this is Component c) c.mGo.mName = value; else mName = value; } }
		public int GetInstanceID() => mId;
		internal virtual Object CloneAsset() { Object o = (Object)MemberwiseClone(); o.mId = ++sNextId; o.mName += "(Clone)"; return o; }
		public static void Destroy(Object obj) { if ((object)obj != null) EngineLoop.sDestroyQueue.Add(obj); }
		public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
		public static Object Instantiate(Object original) => EngineLoop.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => EngineLoop.Clone(original, position, rotation);
		public static Object FindObjectOfType(Type type) => EngineLoop.FindAll(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		static bool Alive(Object o) => (object)o != null && !o.mDestroyed;
		public static bool operator ==(Object x, Object y) => (object)x == null || (object)y == null ? !Alive(x) && !Alive(y) : ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => Alive(o);
		public override string ToString() => name + " (" + GetType().FullName + ")";
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject mGo;
		public GameObject gameObject => mGo;
		public Transform transform => mGo.mTransform;
		public string tag { get => mGo.tag; set => mGo.tag = value; }
		public Collider collider => mGo.collider;
		public AudioSource audio => mGo.audio;
		public Renderer renderer => mGo.renderer;
		public Rigidbody rigidbody => mGo.rigidbody;
		public Component GetComponent(string t) => mGo.GetComponent(t);
		public T GetComponent<T>() where T : Component => mGo.GetComponent<T>();
		public T GetComponentInChildren<T>() where T : Component => mGo.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => mGo.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = 0) => mGo.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => mGo.BroadcastMessage(methodName, options);
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;
		public bool enabled { get => mEnabled; set { if (mEnabled == value) return; mEnabled = value; if (this is MonoBehaviour mb) EngineLoop.RefreshBehaviour(mb); } }
	}
}
