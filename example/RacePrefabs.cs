using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using UnityEngine;
using static SceneKit;

// Car Race prefabs of the local game scene: tracks (counter-clockwise centre lines, start line at point 0), car,
// controls and position marker.
public static partial class LocalGameScene
{
	// Road half-width, grass beyond the road (outside, inside) and wall thickness.
	const float RaceRoad = 10f, RaceGrassOut = 10f, RaceGrassIn = 4f, RaceWall = 8f;

	static partial void AddRacePrefabs(GARTANEX_GameCreator creator)
	{
		AudioClip shot = new AudioClip { name = "StartShot" }, hit = new AudioClip { name = "CarHit" }, spawn = new AudioClip { name = "CarSpawn" };
		GameObject particles = PlayerLoop.CreatePrefab("SpawnParticles");
		creator.EffectsAndSounds.AddRange(new Object[] { shot, hit, spawn, particles });
		creator.RaceGameClip_Audience = new AudioClip { name = "Audience" };
		creator.RaceGamePrefab_Controls = ControlPad("RaceControls", false);
		creator.RaceGamePrefab_Car = PlayerLoop.CreatePrefab("RaceCar", go =>
		{
			go.AddComponent<FSBodyComponent>();
			go.AddComponent<FSShapeComponent>().PolygonCoordinates = new[] { new Vector2(-1.5f, -2.5f), new Vector2(1.5f, -2.5f), new Vector2(1.5f, 2.5f), new Vector2(-1.5f, 2.5f) };
			CarPhysics car = go.AddComponent<CarPhysics>();
			car.meshRenderer = Add<MeshRenderer>(go, "Body");
			car.TrackPoint = Child(go, "TrackPoint").transform;
			car.VisiblePoint = Child(go, "VisiblePoint", 0f, 12f).transform;
			car.DirectionArrow = Add<RageSpline>(go, "DirectionArrow", 0f, 4f);
			car.TeamColorCodeObject = Child(go, "TeamColor");
			Add<RageSpline>(car.TeamColorCodeObject, "Stripe");
			car.EngineSound = Add<AudioSource>(go, "EngineSound");
			car.EngineSound.clip = new AudioClip { name = "Engine" };
			car.TiresSound = Add<AudioSource>(go, "TiresSound");
			car.TiresSound.clip = new AudioClip { name = "Tires" };
			car.EngineSound.loop = car.TiresSound.loop = true;
			car.HitClip = hit;
			car.SpawnSound = spawn;
			car.SpawnParticlesPrefab = particles;
		});
		creator.RaceGamePrefab_PositionMarker = PlayerLoop.CreatePrefab("PositionMarker", go =>
		{
			RaceGameTeamPositionMarker m = go.AddComponent<RaceGameTeamPositionMarker>();
			m.TeamCarRenderer = Add<MeshRenderer>(go, "TeamCar");
			m.Borderline = Add<RageSpline>(go, "Borderline");
		});
		GameObject oval = RaceTrack("RaceTrackOval", creator, shot, 0, -30, 40, -30, 55, -15, 55, 15, 40, 30, -40, 30, -55, 15, -55, -15, -40, -30);
		GameObject square = RaceTrack("RaceTrackSquare", creator, shot, 0, -45, 35, -45, 45, -35, 45, 35, 35, 45, -35, 45, -45, 35, -45, -35, -35, -45);
		// The menu lists four tracks; the paid ids 2 and 3 repeat the two built ones.
		creator.RaceGamePrefab_Tracks = new List<GameObject> { oval, square, oval, square };
	}

	// xy: the centre line's points. The road is one static body of convex quads (one a segment) under TrackScript,
	// created before any other body so that its FixedUpdate steps the world between TrackScript's clear and the
	// cars' reads; the walls (quads along both sides, beyond the grass) push cars back.
	static GameObject RaceTrack(string name, GARTANEX_GameCreator creator, AudioClip shot, params float[] xy)
	{
		return PlayerLoop.CreatePrefab(name, go =>
		{
			Vector2[] c = new Vector2[xy.Length / 2];
			for (int i = 0; i < c.Length; i++)
				c[i] = new Vector2(xy[2 * i], xy[2 * i + 1]);
			// Disabled in the prefab: CreateLocalRaceGame enables it, the online client removes it.
			RaceGame game = go.AddComponent<RaceGame>();
			game.enabled = false;
			game.ControlPrefab = creator.RaceGamePrefab_Controls;
			game.RaceCarPrefab = creator.RaceGamePrefab_Car;
			game.ClipStartShot = shot;
			game.Rounds = 3;
			GameObject track = Child(go, "Track");
			track.AddComponent<TrackScript>();
			GameObject road = Child(track, "Road"), walls = Child(go, "Walls");
			road.AddComponent<FSBodyComponent>().Type = BodyType.Static;
			walls.AddComponent<FSBodyComponent>().Type = BodyType.Static;
			float o = RaceRoad + RaceGrassOut, n = RaceRoad + RaceGrassIn, extent = 0f;
			for (int i = 0; i < c.Length; i++)
			{
				Add<FSShapeComponent>(road, "Road" + i).PolygonCoordinates = RaceBand(c, i, -RaceRoad, RaceRoad);
				Add<FSShapeComponent>(walls, "Outer" + i).PolygonCoordinates = RaceBand(c, i, -o - RaceWall, -o);
				Add<FSShapeComponent>(walls, "Inner" + i).PolygonCoordinates = RaceBand(c, i, n, n + RaceWall);
				extent = Mathf.Max(extent, Mathf.Max(Mathf.Abs(c[i].x), Mathf.Abs(c[i].y)));
			}
			// Cars leaving this box are put back on the track.
			go.AddComponent<BoxCollider>().size = Vector3.one * 2f * (extent + o + RaceWall + 10f);
			RageSpline rs = Add<RageSpline>(go, "TrackSpline");
			rs.gameObject.AddComponent<TrackSpline>();
			foreach (Vector2 p in c)
				rs.spline.points.Add(p);
			// Four columns across the road, two rows behind the start line; a car faces its start point's -x.
			Vector2 dir = (c[1] - c[0]).normalized, left = new Vector2(-dir.y, dir.x);
			Quaternion rot = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 180f);
			for (int k = 0; k < 8; k++)
			{
				Vector2 p = c[0] - dir * (6f + 8f * (k / 4)) + left * (-7.5f + 5f * (k % 4));
				Add<StartPoint>(go, "StartPoint" + k, p.x, p.y).transform.rotation = rot;
			}
		});
	}

	// The quad of segment i between the offsets a and b along the left (inner) normal, mitred at both ends.
	static Vector2[] RaceBand(Vector2[] c, int i, float a, float b)
	{
		int j = (i + 1) % c.Length;
		return new[] { c[i] + RaceMiter(c, i) * a, c[j] + RaceMiter(c, j) * a, c[j] + RaceMiter(c, j) * b, c[i] + RaceMiter(c, i) * b };
	}

	static Vector2 RaceMiter(Vector2[] c, int i)
	{
		Vector2 n1 = RaceLeft(c[(i + c.Length - 1) % c.Length], c[i]), n2 = RaceLeft(c[i], c[(i + 1) % c.Length]);
		return (n1 + n2) / (1f + Vector2.Dot(n1, n2));
	}

	static Vector2 RaceLeft(Vector2 a, Vector2 b)
	{
		Vector2 d = (b - a).normalized;
		return new Vector2(-d.y, d.x);
	}
}
