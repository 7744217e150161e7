// Stand-in for Unity's UnityEngine.BoxCollider, RaycastHit and Rigidbody (not the real engine).
using System;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints { FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32 }

	/// <summary>
	/// Only holds constraints here; nothing moves it, unlike Unity, whose physics drives a
	/// Rigidbody.
	/// </summary>
	public class Rigidbody : Component
	{
		public RigidbodyConstraints constraints { get; set; }
	}

	/// <summary>
	/// Empty here, so Raycast can report no point, normal or distance, all of which Unity's
	/// RaycastHit carries.
	/// </summary>
	public struct RaycastHit
	{
	}

	public class BoxCollider : Component
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
		public Vector3 extents { get => size * 0.5f; set => size = value * 2f; }

		Vector3 ToLocal(Vector3 world)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (world - transform.position), s = transform.lossyScale;
			return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
		}

		Vector3 ToWorld(Vector3 local)
		{
			Vector3 s = transform.lossyScale;
			return transform.position + transform.rotation * new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
		}

		// World-space axis-aligned box around the rotated, scaled box.
		public Bounds bounds
		{
			get
			{
				Vector3 c = ToWorld(center), ext = Vector3.zero, h = size * 0.5f, s = transform.lossyScale;
				for (int i = 0; i < 3; i++)
				{
					Vector3 axis = Vector3.zero;
					axis[i] = h[i] * s[i];
					Vector3 a = transform.rotation * axis;
					ext += new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z));
				}
				return new Bounds(c, ext * 2f);
			}
		}

		// Slab test in the box's own space; the ray parameter is the same in both spaces.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			if (!gameObject.activeInHierarchy)
				return false;
			Vector3 o = ToLocal(ray.origin), d = ToLocal(ray.origin + ray.direction) - o;
			float tMin = 0f, tMax = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				float lo = center[i] - size[i] * 0.5f, hi = center[i] + size[i] * 0.5f;
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < lo || o[i] > hi)
						return false;
					continue;
				}
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
				tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
				if (tMin > tMax)
					return false;
			}
			return true;
		}
	}
}
