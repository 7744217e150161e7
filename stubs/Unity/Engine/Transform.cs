// Stand-in for Unity's UnityEngine.Transform (not the real engine).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		// Setting the parent keeps the world pose, as in Unity.
		public Transform parent { get { return parentTransform; } set { Attach(value, true, true); } }
		internal Transform Root { get { return parentTransform is null ? this : parentTransform.Root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		internal void Attach(Transform p, bool keepWorld, bool sync)
		{
			Vector3 pos = position, s = lossyScale;
			Quaternion rot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
			if (keepWorld)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p is null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
			if (sync)
				PlayerLoop.SyncTree(gameObject);
		}

		public Vector3 position
		{
			get { return parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		/// <summary>
		/// Each axis is multiplied by the parent's and rotation is ignored. A rotated child of a
		/// non-uniformly scaled parent therefore gets a different value from Unity, whose
		/// lossyScale takes the rotation into account.
		/// </summary>
		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale, ps = parentTransform is null ? Vector3.one : parentTransform.lossyScale;
				return new Vector3(s.x * ps.x, s.y * ps.y, s.z * ps.z);
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = localScale;
			Vector3 v = localPosition + localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
			return parentTransform is null ? v : parentTransform.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (!(parentTransform is null))
				p = parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition), s = localScale;
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		// The two-argument form: turns about an axis through the own position, in world space.
		public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle, axis) * rotation; }

		Matrix4x4 LocalToWorld
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform is null ? m : parentTransform.LocalToWorld * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix { get { return LocalToWorld.inverse; } }
	}
}
