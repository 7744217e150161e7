// Stand-in for Unity's UnityEngine.Quaternion (not the real engine).
namespace UnityEngine
{
	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }
		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		// Rotates z degrees about z, then x about x, then y about y.
		public static Quaternion Euler(float x, float y, float z)
		{
			double h = System.Math.PI / 360.0;
			double sx = System.Math.Sin(x * h), cx = System.Math.Cos(x * h);
			double sy = System.Math.Sin(y * h), cy = System.Math.Cos(y * h);
			double sz = System.Math.Sin(z * h), cz = System.Math.Cos(z * h);
			return new Quaternion((float)(sx * cy * cz + cx * sy * sz), (float)(cx * sy * cz - sx * cy * sz),
				(float)(cx * cy * sz - sx * sy * cz), (float)(cx * cy * cz + sx * sy * sz));
		}
		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
		public static Quaternion EulerAngles(float x, float y, float z) { return Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg); }
		public static Quaternion EulerRotation(float x, float y, float z) { return EulerAngles(x, y, z); }
		public Vector3 eulerAngles
		{
			get
			{
				double m02 = 2.0 * (x * z + w * y), m12 = 2.0 * (y * z - w * x), m22 = 1.0 - 2.0 * (x * x + y * y);
				double m10 = 2.0 * (x * y + w * z), m11 = 1.0 - 2.0 * (x * x + z * z);
				double m00 = 1.0 - 2.0 * (y * y + z * z), m20 = 2.0 * (x * z - w * y);
				double ex = System.Math.Asin(System.Math.Clamp(-m12, -1.0, 1.0)), ey, ez;
				if (System.Math.Abs(m12) < 0.9999999)
				{
					ey = System.Math.Atan2(m02, m22);
					ez = System.Math.Atan2(m10, m11);
				}
				else
				{
					ey = System.Math.Atan2(-m20, m00);
					ez = 0.0;
				}
				return new Vector3(Deg(ex), Deg(ey), Deg(ez));
			}
		}
		/// <summary>
		/// This stub folds every angle into [0, 360) and turns -0 into 0, so it never returns a
		/// negative angle; Unity's getter instead keeps angles within a tiny margin below 0 as
		/// small negatives, and moves angles within that margin of 360 down to such negatives.
		/// </summary>
		static float Deg(double rad)
		{
			double d = rad * 180.0 / System.Math.PI % 360.0;
			float f = (float)(d < 0.0 ? d + 360.0 : d);
			return f >= 360f ? 0f : f + 0f;
		}
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			if (axis.sqrMagnitude < 1e-12f)
				return identity;
			axis.Normalize();
			double h = angle * System.Math.PI / 360.0;
			float s = (float)System.Math.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(h));
		}
		public void ToAngleAxis(out float angle, out Vector3 axis)
		{
			float m = (float)System.Math.Sqrt(Dot(this, this));
			float qw = Mathf.Clamp(w / m, -1f, 1f);
			angle = (float)(2.0 * System.Math.Acos(qw) * 180.0 / System.Math.PI);
			float s = (float)System.Math.Sqrt(1.0 - qw * qw);
			axis = s < 1e-6f ? Vector3.right : new Vector3(x, y, z) / (m * s);
		}
		public static Quaternion FromToRotation(Vector3 from, Vector3 to)
		{
			from.Normalize();
			to.Normalize();
			float d = Vector3.Dot(from, to);
			if (d > 0.999999f)
				return identity;
			if (d < -0.999999f)
			{
				Vector3 a = Vector3.Cross(Vector3.right, from);
				if (a.sqrMagnitude < 1e-6f)
					a = Vector3.Cross(Vector3.up, from);
				return AngleAxis(180f, a);
			}
			Vector3 c = Vector3.Cross(from, to);
			Quaternion q = new Quaternion(c.x, c.y, c.z, 1f + d);
			float m = (float)System.Math.Sqrt(Dot(q, q));
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
		// Clamped t, along the shorter arc.
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			double d = Dot(a, b), s = d < 0.0 ? -1.0 : 1.0, wa = 1.0 - t, wb = t;
			d = System.Math.Abs(d);
			if (d < 0.9995)
			{
				double th = System.Math.Acos(d), sn = System.Math.Sin(th);
				wa = System.Math.Sin(wa * th) / sn;
				wb = System.Math.Sin(wb * th) / sn;
			}
			wb *= s;
			Quaternion q = new Quaternion((float)(wa * a.x + wb * b.x), (float)(wa * a.y + wb * b.y), (float)(wa * a.z + wb * b.z), (float)(wa * a.w + wb * b.w));
			float m = (float)System.Math.Sqrt(Dot(q, q));
			return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
		public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
	}
}
