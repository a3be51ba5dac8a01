// Stand-in for the Unity 4 engine's asset types (Material, Mesh, Texture); they hold values and draw nothing.
using System.Collections.Generic;
namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		internal override Object CloneAsset() => new Material { mName = mName + "(Clone)", mColors = new Dictionary<string, Color>(mColors) };
		/// <summary>
		/// Setter only here; Unity's Material.color can also be read.
		/// </summary>
		public Color color { set => SetColor("_Color", value); }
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
		/// <summary>
		/// The size arguments are discarded here.
		/// </summary>
		public Texture2D(int width, int height) { }
	}
}
