// Stand-in for the Unity 4 engine's Transform (parent/child hierarchy, local/world conversion).
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform mParent;
		internal List<Transform> mChildren = new List<Transform>();
		/// <summary>
		/// Public fields here, unlike Unity, where localPosition, localScale and localRotation are
		/// properties.
		/// </summary>
		public Vector3 localPosition, localScale = Vector3.one;
		public Quaternion localRotation = Quaternion.identity;
		internal Transform() { }

		public Vector3 position { get => TransformPoint(Vector3.zero); set => localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		public Quaternion rotation
		{
			get => mParent == null ? localRotation : mParent.rotation * localRotation;
			set => localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 p)
		{
			p = localPosition + localRotation * Vector3.Scale(localScale, p);
			return mParent == null ? p : mParent.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			p = Quaternion.Inverse(localRotation) * ((mParent == null ? p : mParent.InverseTransformPoint(p)) - localPosition);
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Vector3 worldPosition) { if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up); }

		public Transform parent
		{
			get => mParent;
			set
			{
				if (value == mParent) return;
				Vector3 pos = position, sc = lossyScale; Quaternion rot = rotation;
				mParent?.mChildren.Remove(this);
				mParent = value;
				value?.mChildren.Add(this);
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				position = pos; rotation = rot; localScale = new Vector3(sc.x / ps.x, sc.y / ps.y, sc.z / ps.z);
				EngineLoop.Refresh(mGo);
			}
		}
		public int childCount => mChildren.Count;
		public Transform GetChild(int index) => mChildren[index];
		public bool IsChildOf(Transform p) => this == p || (mParent != null && mParent.IsChildOf(p));
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) if ((t = t.mChildren.Find(c => c.mGo.mName == part)) == null) return null;
			return t;
		}
		public Transform FindChild(string name) => Find(name);
		public IEnumerator GetEnumerator() => mChildren.ToArray().GetEnumerator();
	}
}
