// Stand-in for Farseer's BodyFactory: builds an FSBody from the FSShapeComponents that belong to an FSBodyComponent.
using System;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using UnityEngine;

namespace FarseerPhysics.Factories
{
	internal static class BodyFactory
	{
		internal static FSBody Build(FSBodyComponent owner)
		{
			FSBody b = new FSBody { UserFSBodyComponent = owner };
			Transform t = owner.transform;
			Vector3 right = t.rotation * Vector3.right;
			b.SetTransform(new FVector2(t.position.x, t.position.y), (float)Math.Atan2(right.y, right.x));
			float mass = 0f;
			foreach (FSShapeComponent s in owner.GetComponentsInChildren<FSShapeComponent>())
			{
				if (OwnerOf(s.transform) != owner)
					continue;
				FSFixture f = new FSFixture { Body = b, restitution = s.Restitution };
				int n = s.PolygonCoordinates.Length >= 3 ? s.PolygonCoordinates.Length : 0;
				f.vertices = new FVector2[n];
				for (int i = 0; i < n; i++)
					f.vertices[i] = ToLocal(b, s.transform.position + s.transform.rotation * (Vector3)s.PolygonCoordinates[i]);
				float area = 0f;
				for (int i = 0; i < n; i++)
				{
					FVector2 v = f.vertices[i], w = f.vertices[(i + 1) % n];
					area += (v.X * w.Y - w.X * v.Y) / 2f;
					f.center += v * (1f / n);
				}
				if (area < 0f)
					Array.Reverse(f.vertices);
				if (n == 0)
				{
					f.center = ToLocal(b, s.transform.position);
					f.radius = f.bound = s.CircleRadius;
					area = Mathf.PI * s.CircleRadius * s.CircleRadius;
				}
				foreach (FVector2 v in f.vertices)
					f.bound = Math.Max(f.bound, (v - f.center).Length());
				mass += Math.Abs(area) * s.Density;
				b.bound = Math.Max(b.bound, f.center.Length() + f.bound);
				b.FixtureList.Add(f);
			}
			// Unlike Farseer, no rotational inertia or centre of mass is worked out, so collisions
			// never make a body spin. Mass is area times density, summed over this body's own
			// shapes.
			b.Mass = owner.Type == BodyType.Static ? 0f : mass > 0f ? mass : 1f;
			b.invMass = b.Mass > 0f ? 1f / b.Mass : 0f;
			FSWorld.Add(b);
			return b;
		}

		static FSBodyComponent OwnerOf(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				FSBodyComponent c = t.GetComponent<FSBodyComponent>();
				if (c != null)
					return c;
			}
			return null;
		}

		static FVector2 ToLocal(FSBody b, Vector3 world)
		{
			float c = (float)Math.Cos(b.rotation), s = (float)Math.Sin(b.rotation), x = world.x - b.position.X, y = world.y - b.position.Y;
			return new FVector2(c * x + s * y, -s * x + c * y);
		}
	}
}
