// Stand-in for Unity's UnityEngine.Matrix4x4 (not the real engine).
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
		// Column-major index: row + 4 * column.
		public float this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new System.IndexOutOfRangeException();
				}
			}
			set
			{
				switch (i)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new System.IndexOutOfRangeException();
				}
			}
		}
		public float this[int row, int column] { get { return this[row + column * 4]; } set { this[row + column * 4] = value; } }
		public static Matrix4x4 identity { get { Matrix4x4 m = new Matrix4x4(); m.m00 = m.m11 = m.m22 = m.m33 = 1f; return m; } }
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Matrix4x4 m = new Matrix4x4();
			Vector3[] axes = { q * new Vector3(s.x, 0f, 0f), q * new Vector3(0f, s.y, 0f), q * new Vector3(0f, 0f, s.z), pos };
			for (int c = 0; c < 4; c++)
				for (int r = 0; r < 3; r++)
					m[r, c] = axes[c][r];
			m.m33 = 1f;
			return m;
		}
		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}
		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
		}
		public Vector3 MultiplyPoint3x4(Vector3 p) { return MultiplyVector(p) + new Vector3(m03, m13, m23); }
		public Vector3 MultiplyPoint(Vector3 p) { return MultiplyPoint3x4(p) / (m30 * p.x + m31 * p.y + m32 * p.z + m33); }
		// Gauss-Jordan elimination; a singular matrix gives the zero matrix.
		public Matrix4x4 inverse
		{
			get
			{
				double[,] t = new double[4, 8];
				for (int r = 0; r < 4; r++)
				{
					for (int c = 0; c < 4; c++)
						t[r, c] = this[r, c];
					t[r, r + 4] = 1.0;
				}
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int r = c + 1; r < 4; r++)
						if (System.Math.Abs(t[r, c]) > System.Math.Abs(t[p, c]))
							p = r;
					if (System.Math.Abs(t[p, c]) < 1e-12)
						return new Matrix4x4();
					for (int k = 0; k < 8; k++)
						(t[c, k], t[p, k]) = (t[p, k], t[c, k]);
					double f = t[c, c];
					for (int k = 0; k < 8; k++)
						t[c, k] /= f;
					for (int r = 0; r < 4; r++)
						if (r != c && t[r, c] != 0.0)
						{
							double g = t[r, c];
							for (int k = 0; k < 8; k++)
								t[r, k] -= g * t[c, k];
						}
				}
				Matrix4x4 m = new Matrix4x4();
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++)
						m[r, c] = (float)t[r, c + 4];
				return m;
			}
		}
	}
}
