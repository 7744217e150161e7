// Stand-in for FarseerUnity's physics world (a plain 2D stepper: integration, overlap tests, push-out and bounce).
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics
{
	internal static class FSWorld
	{
		static readonly List<FSBody> bodies = new List<FSBody>();
		static float lastStep = -1f;

		internal static void Add(FSBody b)
		{
			b.inWorld = true;
			bodies.Add(b);
		}

		internal static void Remove(FSBody b)
		{
			b.inWorld = false;
			bodies.Remove(b);
		}

		// Called by every FSBodyComponent's FixedUpdate; only the first call in a fixed step steps the world.
		internal static void StepOnce()
		{
			if (UnityEngine.Time.time == lastStep)
				return;
			lastStep = UnityEngine.Time.time;
			foreach (FSBody b in bodies.FindAll(x => x.UserFSBodyComponent == null))
				Remove(b);
			Step(UnityEngine.Time.fixedDeltaTime);
		}

		static void Step(float dt)
		{
			List<FSBody> live = bodies.FindAll(x => x.UserFSBodyComponent.IsActive());
			foreach (FSBody b in live)
			{
				if (b.invMass == 0f)
					continue;
				b.LinearVelocity *= 1f / (1f + dt * b.LinearDamping);
				Sweep(b, b.LinearVelocity * dt, live);
				b.rotation += b.AngularVelocity * dt;
			}
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					if (live[i].invMass == 0f && live[j].invMass == 0f || (live[j].position - live[i].position).Length() > live[i].bound + live[j].bound)
						continue;
					foreach (FSFixture fa in live[i].FixtureList)
						foreach (FSFixture fb in live[j].FixtureList)
							if (live[i].inWorld && live[j].inWorld)
								Collide(fa, fb);
				}
			foreach (FSBody b in live)
				if (b.inWorld && b.invMass > 0f)
					b.UserFSBodyComponent.ResetInterpolation();
		}

		// A fast body moves in steps of half its smallest fixture and stops where it runs into a plain static body (one
		// without OnCollision), as Farseer's continuous collision keeps it from passing through walls.
		static void Sweep(FSBody b, FVector2 move, List<FSBody> live)
		{
			float size = float.MaxValue;
			foreach (FSFixture f in b.FixtureList)
				size = Math.Min(size, f.bound);
			int n = Math.Clamp((int)Math.Ceiling(move.Length() * 2f / size), 1, 16);
			for (int k = 0; k < n; k++)
			{
				b.position += move * (1f / n);
				if (n > 1)
					foreach (FSBody s in live)
						if (s.invMass == 0f && s.OnCollision == null)
							foreach (FSFixture fa in b.FixtureList)
								foreach (FSFixture fs in s.FixtureList)
									if (Overlap(fa, fs, out FVector2 normal, out _, out _) && FVector2.Dot(move, normal) > 0.25f * move.Length())
										return;
			}
		}

		/// <summary>
		/// Only linear velocities and positions change here. Unlike Farseer, there is no friction,
		/// no angular impulse and no iterative solver, and the whole overlap is pushed out at once
		/// instead of being corrected a little each step.
		/// </summary>
		static void Collide(FSFixture fa, FSFixture fb)
		{
			FSBody a = fa.Body, b = fb.Body;
			if ((b.ToWorld(fb.center) - a.ToWorld(fa.center)).Length() > fa.bound + fb.bound)
				return;
			FVector2 n, p;
			float depth;
			if (!Overlap(fa, fb, out n, out p, out depth))
				return;
			Contact c = new Contact(n, p);
			// These handlers run on every step while the fixtures overlap, unlike Farseer, which
			// raises OnCollision only when a contact begins touching.
			if (!(Report(fa, fb, c) & Report(fb, fa, c)))
				return;
			float im = a.invMass + b.invMass;
			float vn = FVector2.Dot(b.LinearVelocity - a.LinearVelocity, n);
			if (vn < 0f)
			{
				float k = -(1f + Math.Max(fa.restitution, fb.restitution)) * vn / im;
				a.LinearVelocity -= n * (k * a.invMass);
				b.LinearVelocity += n * (k * b.invMass);
			}
			a.position -= n * (depth * a.invMass / im);
			b.position += n * (depth * b.invMass / im);
			fa.AfterCollision?.Invoke(fa, fb, c);
			fb.AfterCollision?.Invoke(fb, fa, c);
		}

		static bool Report(FSFixture own, FSFixture other, Contact c)
		{
			bool ok = true;
			if (own.Body.OnCollision != null)
				foreach (OnCollisionEventHandler h in own.Body.OnCollision.GetInvocationList())
					ok &= h(own, other, c);
			return ok;
		}

		// Normal n points from fa to fb, p is the contact point, depth the overlap along n.
		static bool Overlap(FSFixture fa, FSFixture fb, out FVector2 n, out FVector2 p, out float depth)
		{
			bool ca = fa.vertices.Length == 0, cb = fb.vertices.Length == 0;
			FVector2 pa = fa.Body.ToWorld(fa.center), pb = fb.Body.ToWorld(fb.center);
			p = FVector2.Zero;
			if (ca && cb)
			{
				n = pb - pa;
				float d = n.Length();
				depth = fa.radius + fb.radius - d;
				n = d > 0f ? n * (1f / d) : new FVector2(0f, 1f);
				p = pa + n * (fa.radius - depth / 2f);
				return depth > 0f;
			}
			if (ca || cb)
			{
				FSFixture circle = ca ? fa : fb;
				FVector2 c = ca ? pa : pb;
				bool hit = CirclePolygon(c, circle.radius, (ca ? fb : fa).WorldVertices(), out n, out depth);
				p = c - n * (circle.radius - depth / 2f);
				if (ca)
					n = -n;
				return hit;
			}
			FVector2[] va = fa.WorldVertices(), vb = fb.WorldVertices();
			FVector2 na, nb, da, db;
			float sa = MaxSeparation(va, vb, out na, out db), sb = MaxSeparation(vb, va, out nb, out da);
			if (sa >= sb)
			{
				n = na;
				depth = -sa;
				p = db + na * (depth / 2f);
			}
			else
			{
				n = -nb;
				depth = -sb;
				p = da + nb * (depth / 2f);
			}
			return depth > 0f;
		}

		// Largest separation of poly's vertices from one face of face (counter-clockwise); n is that face's outward normal.
		static float MaxSeparation(FVector2[] face, FVector2[] poly, out FVector2 n, out FVector2 deepest)
		{
			float best = float.MinValue;
			n = deepest = FVector2.Zero;
			for (int i = 0; i < face.Length; i++)
			{
				FVector2 e = face[(i + 1) % face.Length] - face[i], fn = new FVector2(e.Y, -e.X);
				fn.Normalize();
				float s = float.MaxValue;
				FVector2 d = FVector2.Zero;
				foreach (FVector2 v in poly)
				{
					float t = FVector2.Dot(fn, v - face[i]);
					if (t < s)
					{
						s = t;
						d = v;
					}
				}
				if (s > best)
				{
					best = s;
					n = fn;
					deepest = d;
				}
			}
			return best;
		}

		// n points from the polygon to the circle's centre c.
		static bool CirclePolygon(FVector2 c, float r, FVector2[] poly, out FVector2 n, out float depth)
		{
			float best = float.MinValue;
			int face = 0;
			n = FVector2.Zero;
			for (int i = 0; i < poly.Length; i++)
			{
				FVector2 e = poly[(i + 1) % poly.Length] - poly[i], fn = new FVector2(e.Y, -e.X);
				fn.Normalize();
				float s = FVector2.Dot(fn, c - poly[i]);
				if (s > best)
				{
					best = s;
					face = i;
					n = fn;
				}
			}
			depth = r - best;
			if (best <= 0f || best > r)
				return best <= 0f;
			FVector2 v = poly[face], edge = poly[(face + 1) % poly.Length] - v;
			float u = Math.Clamp(FVector2.Dot(c - v, edge) / FVector2.Dot(edge, edge), 0f, 1f);
			FVector2 d = c - (v + edge * u);
			float len = d.Length();
			n = d * (1f / len);
			depth = r - len;
			return depth > 0f;
		}
	}
}
