// Stand-in for the Unity 4 engine's asset types (Material, Mesh, Texture); they hold values and draw nothing.
using System.Collections.Generic;
namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		public Material() { }
		public Material(Material source) { mName = source.mName; mColors = new Dictionary<string, Color>(source.mColors); }
		internal override Object CloneAsset() { Material m = new Material(this); m.mName += "(Clone)"; return m; }
		public Color color { get => mColors.TryGetValue("_Color", out Color c) ? c : Color.white; set => SetColor("_Color", value); }
		public void SetColor(string name, Color c) => mColors[name] = c;
	}

	public class Mesh : Object
	{
		Vector3[] mVerts = new Vector3[0];
		public Bounds bounds;
		public Vector3[] vertices
		{
			get => (Vector3[])mVerts.Clone();
			set
			{
				mVerts = (Vector3[])value.Clone();
				bounds = new Bounds(mVerts.Length > 0 ? mVerts[0] : Vector3.zero, Vector3.zero);
				foreach (Vector3 v in mVerts) bounds.Encapsulate(v);
			}
		}
	}

	public class Texture : Object { }
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { }
	}
}
