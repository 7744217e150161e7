// Stand-in for Farseer's FixedArray2 (a pair of values, here the contact points of a manifold).
namespace FarseerPhysics.Common
{
	public struct FixedArray2<T>
	{
		T v0, v1;
		public T this[int i]
		{
			get { return i == 0 ? v0 : v1; }
			set { if (i == 0) v0 = value; else v1 = value; }
		}
	}
}
