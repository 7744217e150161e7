// Stand-in for the RageSpline vector-shape plug-in's RageSpline component (not the real plug-in).
using System.Collections.Generic;
using UnityEngine;

public class RageSpline : MonoBehaviour
{
	// A path through control points in the object's local space, as a polyline; t in 0..1 runs over it with an equal share per segment.
	[System.Serializable]
	public class Path
	{
		public List<Vector3> points = new List<Vector3>();
		public bool closed = true;

		int Segments { get { return closed ? points.Count : points.Count - 1; } }

		public Vector3 GetPoint(float t)
		{
			if (points.Count < 2)
				return points.Count == 1 ? points[0] : Vector3.zero;
			int i;
			float f = Locate(t, out i);
			Vector3 a = points[i], b = points[(i + 1) % points.Count];
			return a + (b - a) * f;
		}

		// The tangent turned a quarter to the left in the x-y plane.
		public Vector3 GetNormal(float t)
		{
			if (points.Count < 2)
				return Vector3.zero;
			int i;
			Locate(t, out i);
			Vector3 d = (points[(i + 1) % points.Count] - points[i]).normalized;
			return new Vector3(-d.y, d.x, 0f);
		}

		// Segment index and fraction within it; closed paths wrap t, open ones clamp it.
		float Locate(float t, out int i)
		{
			int n = Segments;
			t = closed ? t - Mathf.Floor(t) : Mathf.Clamp01(t);
			float s = t * n;
			i = Mathf.Min((int)s, n - 1);
			return s - i;
		}
	}

	public Path spline = new Path();
	public Color fillColor1 = new Color(1f, 1f, 1f, 1f);
	public Color fillColor2 = new Color(1f, 1f, 1f, 1f);
	public Color outlineColor1 = new Color(0f, 0f, 0f, 1f);
	public Color outlineColor2 = new Color(0f, 0f, 0f, 1f);

	// There is no mesh in a console run; the colours above are the shape's whole visible state.
	public void RefreshMesh(bool refreshFillTriangulation = true, bool refreshEmbossUV = true, bool refreshPhysics = true)
	{
	}
}
