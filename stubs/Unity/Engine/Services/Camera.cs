// Stand-in for Unity's UnityEngine.Camera (not the real engine): an orthographic camera looking along its transform's forward (+z).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TransparencySortMode { Orthographic = 2 }

	public class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();

		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public TransparencySortMode transparencySortMode { get; set; }

		public Camera()
		{
			all.Add(this);
		}

		// The first enabled camera in the scene tagged "MainCamera" or named "Main Camera"/"MainCamera", else the first enabled one.
		public static Camera main
		{
			// Unity itself looks only at the MainCamera tag and gives null when no enabled camera
			// has it; the name checks and the fallback to any camera exist only here.
			get
			{
				all.RemoveAll(c => c == null);
				Camera any = null;
				foreach (Camera c in all)
				{
					if (!c.enabled || !c.gameObject.Live)
						continue;
					if (c.gameObject.tag == "MainCamera" || c.gameObject.name == "Main Camera" || c.gameObject.name == "MainCamera")
						return c;
					any = any ?? c;
				}
				return any;
			}
		}

		float pixelWidth => rect.width * Screen.width;
		float pixelHeight => rect.height * Screen.height;
		public float aspect => pixelWidth / pixelHeight;

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			float h = orthographicSize, w = h * aspect;
			return new Vector3((v.x / w + 1f) * 0.5f, (v.y / h + 1f) * 0.5f, v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 viewport)
		{
			float h = orthographicSize, w = h * aspect;
			Vector3 v = new Vector3((viewport.x * 2f - 1f) * w, (viewport.y * 2f - 1f) * h, viewport.z);
			return transform.position + transform.rotation * v;
		}

		Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(rect.x * Screen.width + v.x * pixelWidth, rect.y * Screen.height + v.y * pixelHeight, v.z);
		Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3((s.x - rect.x * Screen.width) / pixelWidth, (s.y - rect.y * Screen.height) / pixelHeight, s.z);
		public Vector3 WorldToScreenPoint(Vector3 world) => ViewportToScreenPoint(WorldToViewportPoint(world));
		public Vector3 ScreenToWorldPoint(Vector3 screen) => ViewportToWorldPoint(ScreenToViewportPoint(screen));

		public Ray ScreenPointToRay(Vector3 screen)
		{
			// The ray starts on the camera's own plane here, while Unity starts it on the camera's
			// near clip plane.
			screen.z = 0f;
			return new Ray(ScreenToWorldPoint(screen), transform.rotation * new Vector3(0f, 0f, 1f));
		}
	}
}
