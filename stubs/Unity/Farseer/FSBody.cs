// Stand-in for FarseerUnity's FSBody and FSFixture (plain 2D rigid bodies, not the real physics engine).
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	public enum BodyType { Static, Dynamic }

	public delegate bool OnCollisionEventHandler(FSFixture fixtureA, FSFixture fixtureB, Contact contact);
	public delegate void AfterCollisionEventHandler(FSFixture fixtureA, FSFixture fixtureB, Contact contact);

	public class FSBody
	{
		internal FVector2 position;
		internal float rotation, invMass, bound;
		internal bool inWorld;
		public OnCollisionEventHandler OnCollision;
		public List<FSFixture> FixtureList { get; } = new List<FSFixture>();
		public FSBodyComponent UserFSBodyComponent { get; internal set; }
		public FVector2 LinearVelocity { get; set; }
		public float AngularVelocity { get; set; }
		public float LinearDamping { get; set; }
		public float Mass { get; internal set; }
		public FVector2 Position { get { return position; } set { position = value; } }
		public float Rotation { get { return rotation; } set { rotation = value; } }

		public void SetTransform(FVector2 position, float rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		/// <summary>
		/// Unlike Farseer, nothing is woken and no overload takes a point that adds spin. This only
		/// adds impulse times inverse mass to the velocity, so static bodies stay still.
		/// </summary>
		public void ApplyLinearImpulse(FVector2 impulse)
		{
			LinearVelocity += impulse * invMass;
		}

		internal FVector2 ToWorld(FVector2 local)
		{
			float c = (float)System.Math.Cos(rotation), s = (float)System.Math.Sin(rotation);
			return new FVector2(position.X + c * local.X - s * local.Y, position.Y + s * local.X + c * local.Y);
		}
	}

	public class FSFixture
	{
		internal FVector2[] vertices;
		internal FVector2 center;
		internal float radius, bound, restitution;
		public AfterCollisionEventHandler AfterCollision;
		public FSBody Body { get; internal set; }

		internal FVector2[] WorldVertices()
		{
			FVector2[] w = new FVector2[vertices.Length];
			for (int i = 0; i < w.Length; i++)
				w[i] = Body.ToWorld(vertices[i]);
			return w;
		}
	}
}
