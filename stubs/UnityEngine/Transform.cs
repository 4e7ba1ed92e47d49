// Stand-in for Unity's UnityEngine.Transform (engine not rebuilt): parent and children, local and world
// position, rotation and scale by plain TRS composition, Translate and Rotate.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only Self is defined here; Unity's Space also has World, and Translate takes relativeTo but
	/// never reads it.
	/// </summary>
	public enum Space { Self }

	public class Transform : Component
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;
		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }

		internal Transform Root => parentValue == null ? this : parentValue.Root;

		public Transform parent
		{
			get => parentValue;
			set => SetParent(value, true);
		}

		internal void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentValue) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			parentValue?.children.Remove(this);
			parentValue = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				position = pos;
				rotation = rot;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			UnityHost.RefreshTree(go);
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		internal Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

		public Vector3 position
		{
			get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
			set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
			set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		/// <summary>
		/// Read-only in this stub; Unity's Transform.up can also be set.
		/// </summary>
		public Vector3 up => rotation * Vector3.up;

		internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 d = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
		}

		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => position += rotation * new Vector3(x, y, z);

		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
	}
}
