// Stand-in for FarseerUnity's FVector2 (the XNA-style 2D vector of its physics engine).
namespace Microsoft.Xna.Framework
{
	public struct FVector2
	{
		public float X, Y;
		public FVector2(float x, float y) { X = x; Y = y; }
		public static FVector2 Zero { get { return new FVector2(0f, 0f); } }
		public float Length() { return (float)System.Math.Sqrt(X * X + Y * Y); }
		public void Normalize()
		{
			float l = Length();
			// A zero vector is left unchanged here; XNA-style Normalize divides regardless and
			// gives NaN.
			if (l > 0f)
			{
				X /= l;
				Y /= l;
			}
		}
		public static float Dot(FVector2 a, FVector2 b) { return a.X * b.X + a.Y * b.Y; }
		public static FVector2 operator +(FVector2 a, FVector2 b) { return new FVector2(a.X + b.X, a.Y + b.Y); }
		public static FVector2 operator -(FVector2 a, FVector2 b) { return new FVector2(a.X - b.X, a.Y - b.Y); }
		public static FVector2 operator -(FVector2 a) { return new FVector2(-a.X, -a.Y); }
		public static FVector2 operator *(FVector2 a, float f) { return new FVector2(a.X * f, a.Y * f); }
		public static FVector2 operator *(float f, FVector2 a) { return new FVector2(a.X * f, a.Y * f); }
		public static bool operator ==(FVector2 a, FVector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(FVector2 a, FVector2 b) { return !(a == b); }
		public override bool Equals(object o) { return o is FVector2 v && v == this; }
		public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31; }
	}
}
