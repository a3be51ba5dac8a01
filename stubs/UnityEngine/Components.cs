// Stand-in for the Unity 4 engine's built-in components (colliders, renderers, camera, light, audio, particles, text); they hold values and draw or play nothing.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		/// <summary>
		/// Computed even when the collider is disabled; Unity returns an empty box then.
		/// </summary>
		public Bounds bounds => WorldBounds();
		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
		internal Bounds Box(Vector3 center, Vector3 size)
		{
			Vector3 e = size * 0.5f;
			Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
			for (int i = 0; i < 8; i++) b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}
	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		internal override Bounds WorldBounds() => Box(center, size);
	}
	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			// No center offset here, unlike Unity's SphereCollider.
			return new Bounds(transform.position, Vector3.one * (2 * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)))));
		}
	}
	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		/// <summary>
		/// Height is fixed at 2 along y with no center; Unity's CapsuleCollider sets height,
		/// direction and center.
		/// </summary>
		internal override Bounds WorldBounds() => Box(Vector3.zero, new Vector3(2 * radius, Mathf.Max(2, 2 * radius), 2 * radius));
	}
	public class Rigidbody : Component
	{
		public bool isKinematic;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}
	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
	}
	public class MeshFilter : Component
	{
		Mesh mShared;
		bool mOwn;
		public Mesh sharedMesh { get => mShared; set { mShared = value; mOwn = false; } }
		public Mesh mesh
		{
			get { if (!mOwn) { mShared = mShared == null ? new Mesh() : (Mesh)mShared.CloneAsset(); mOwn = true; } return mShared; }
		}
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (GameObject g in EngineLoop.sObjects)
					if (g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}
	}
	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1;
	}

	public class AudioClip : Object { }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }
	}
	public class AudioListener : Behaviour
	{
		public static bool pause;
	}
	public enum AudioSpeakerMode { Stereo }
	public static class AudioSettings
	{
		/// <summary>
		/// Fixed at Stereo; Unity reports the output device's mode.
		/// </summary>
		public static AudioSpeakerMode driverCaps => AudioSpeakerMode.Stereo;
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
	}

	public class ParticleSystem : Component
	{
		public float time;
		public void Play() { }
	}
	public class TextMesh : Component
	{
		public string text = "";
	}
}
