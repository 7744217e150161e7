// Stand-in for Farseer's Contact (one touching pair of fixtures in the current step).
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
	public class Contact
	{
		readonly FVector2 normal, point;
		internal Contact(FVector2 normal, FVector2 point)
		{
			this.normal = normal;
			this.point = point;
		}
		public void GetWorldManifold(out FVector2 normal, out FixedArray2<FVector2> points)
		{
			normal = this.normal;
			points = new FixedArray2<FVector2>();
			points[0] = point;
			points[1] = point;
		}
	}
}
