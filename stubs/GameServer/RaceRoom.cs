// Stand-in for the game server's race game (part of the game-server stand-in, see GameServer.cs).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Car Race on the server, on the centre line, start points and laps of the client's own track prefabs: cars always
// accelerate and turn to the input's direction angle, are kept on the road, count laps along the centre line; the
// finish order (or the time) ends the game.
public class RaceRoom : Room<RaceRoom.Car>
{
	public class Track
	{
		public Vector2 Center;
		public float Size, Steer;
		public int Rounds;
		public Vector2[] Line;
		public List<(Vector2 pos, float angle)> Starts = new List<(Vector2, float)>();
	}

	public class Car : Vehicle
	{
		public int Place;
		public float Angle, Target, Speed, Progress, FinishTime;
	}

	static List<Track> tracks;
	Track track;
	float countdown = -1;
	int finished;

	public static void Load(List<GameObject> prefabs)
	{
		tracks = prefabs.Select(p =>
		{
			BoxCollider box = p.GetComponent<BoxCollider>();
			RageSpline rs = p.GetComponentInChildren<RageSpline>();
			RaceGame game = p.GetComponent<RaceGame>();
			Track t = new Track { Center = box.center, Size = Mathf.Max(box.size.x, box.size.y), Steer = game.GetMaxSteerSpeed() * Mathf.Rad2Deg, Rounds = Mathf.Max(1, Mathf.RoundToInt(game.Rounds)) };
			t.Line = rs.spline.points.Select(v => (Vector2)(rs.transform.position + v)).ToArray();
			foreach (StartPoint s in p.GetComponentsInChildren<StartPoint>(true))
				t.Starts.Add((s.transform.position, s.transform.rotation.eulerAngles.z - 90f));
			return t;
		}).ToList();
	}

	protected override void Setup()
	{
		MapID = Mathf.Clamp(MapID, 0, tracks.Count - 1);
		track = tracks[MapID];
		int team = AddPlayers();
		while (Vehicles.Count < 2)
			AddBot(team++);
		foreach (Car c in Vehicles)
		{
			(c.Pos, c.Angle) = track.Starts[c.ID % track.Starts.Count];
			c.Target = c.Angle;
			c.Progress = Param(c.Pos);
			if (c.Progress > track.Line.Length / 2f)
				c.Progress -= track.Line.Length;
		}
	}

	protected override void AddObjects(GameServer.Member m)
	{
		foreach (Car c in Vehicles)
			Net.RPC(m.Player, View, "Client_AddRaceCar", c.ID, (Vector3)c.Pos, Quaternion.Euler(0f, 0f, c.Angle), V(TeamColor(c.Team)), V(c.Local == 0 ? Color.black : Color.white), false);
		if (!Running && countdown < 0 && !Finished)
			Net.RPC(m.Player, View, "Client_SetCentralText", "Touch Ready!", true, true, true, 1f);
	}

	void Info(Car c, string text, bool blink = false) => ToInput(c, "SetClientInfoText", text, text != "", blink, V(Color.white), 1f);

	protected override void Receive(Car car, NetworkServer.Message m)
	{
		if (m.Name == "ClientClickedReady")
			car.Ready = true;
		else if (m.Name == "OnSerializeNetworkView")
			m.Stream.Serialize(ref car.Target);
	}

	// Position along the centre line in segments (0..Line.Length).
	float Param(Vector2 p)
	{
		float best = float.MaxValue, param = 0f;
		for (int i = 0; i < track.Line.Length; i++)
		{
			Vector2 a = track.Line[i], d = track.Line[(i + 1) % track.Line.Length] - a;
			float t = Mathf.Clamp01(Vector2.Dot(p - a, d) / d.sqrMagnitude), dist = (a + d * t - p).magnitude;
			if (dist < best)
			{
				best = dist;
				param = i + t;
			}
		}
		return param;
	}

	Vector2 Point(float s)
	{
		int i = (int)s % track.Line.Length;
		return track.Line[i] + (track.Line[(i + 1) % track.Line.Length] - track.Line[i]) * (s - (int)s);
	}

	Vector2 Nearest(Vector2 p)
	{
		float s = Param(p);
		return Point(s);
	}

	protected override void Update(float dt)
	{
		if (!Running)
		{
			if (countdown < 0 && AllReady)
				countdown = 3f;
			if (countdown >= 0)
			{
				int shown = Mathf.CeilToInt(countdown);
				countdown -= dt;
				if (Mathf.CeilToInt(countdown) != shown || countdown < 0)
					CentralText(countdown < 0 ? "Go!" : "" + Mathf.CeilToInt(countdown));
				if (countdown < 0)
				{
					Running = true;
					foreach (Car c in Vehicles)
					{
						ToInput(c, "SetMode", (int)VehicleControls.Mode.Play);
						Info(c, "Lap 1 of " + track.Rounds);
					}
				}
			}
			return;
		}
		TimeLeft -= dt;
		if (TimeLeft < Server.GameSeconds - 4f && TimeLeft + dt >= Server.GameSeconds - 4f)
			CentralText("", false);
		int n = track.Line.Length;
		foreach (Car c in Vehicles.Where(c => c.FinishTime == 0))
		{
			if (c.Bot)
			{
				float s = Param(c.Pos) + 0.6f;
				Vector2 ahead = Point(s) - c.Pos;
				c.Target = Mathf.Atan2(-ahead.x, ahead.y) * Mathf.Rad2Deg;
			}
			float diff = Mathf.Repeat(c.Target - c.Angle + 180f, 360f) - 180f;
			c.Angle += Mathf.Clamp(diff, -track.Steer * dt, track.Steer * dt);
			c.Speed = Mathf.Min(c.Speed + 20f * dt, c.Bot ? 26f : 30f);
			c.Pos += (Vector2)(Quaternion.Euler(0f, 0f, c.Angle) * Vector3.up) * c.Speed * dt;
			Vector2 near = Nearest(c.Pos);
			if ((c.Pos - near).magnitude > 14f)
			{
				c.Pos = near + (c.Pos - near).normalized * 14f;
				c.Speed *= 0.5f;
			}
			float p = Param(c.Pos), last = Mathf.Repeat(c.Progress, n), delta = p - last;
			if (delta < -n / 2f)
				delta += n;
			else if (delta > n / 2f)
				delta -= n;
			int lap = Mathf.FloorToInt(c.Progress / n);
			c.Progress += delta;
			if (Mathf.FloorToInt(c.Progress / n) > lap && lap + 1 < track.Rounds)
				Info(c, "Lap " + (lap + 2) + " of " + track.Rounds);
			if (c.Progress >= track.Rounds * n)
			{
				c.FinishTime = Server.GameSeconds - TimeLeft;
				c.Place = ++finished;
				ToInput(c, "SetMode", (int)VehicleControls.Mode.Finished);
				Info(c, c.Place + ". place!");
			}
		}
		if (Vehicles.Where(c => !c.Bot && !c.Left).All(c => c.FinishTime > 0) || TimeLeft <= 0)
			End();
	}

	void End()
	{
		Running = false;
		ToInputs("SetMode", (int)VehicleControls.Mode.Finished);
		List<Car> heads = Vehicles.Where(c => c.Local == 0).ToList();
		Car winner = heads.OrderByDescending(Value).First();
		CentralText(winner.Name + " wins!");
		Finish(heads.Select(c => (c.Name, c.Owner?.Uuid, TeamColor(c.Team), c.FinishTime > 0 ? c.FinishTime.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s" : "did not finish", Value(c), c.Left)).ToList());
	}

	float Value(Car c) => Vehicles.Where(x => x.Team == c.Team).Max(x => x.FinishTime > 0 ? 10000f - x.FinishTime : x.Progress);

	protected override void WritePrefix(BitStream s)
	{
		char audience = (char)(Running ? 120 : 40);
		s.Serialize(ref audience);
	}

	protected override void WriteObjects(BitStream s)
	{
		char count = (char)Vehicles.Count;
		s.Serialize(ref count);
		foreach (Car c in Vehicles)
		{
			Header(s, c.ID, 6);
			bool active = true;
			s.Serialize(ref active);
			WritePosition(s, c.Pos, track.Center, track.Size);
			WriteAngle(s, c.Angle);
			char pitch = (char)(40 + c.Speed * 4), volume = (char)(Running ? 160 : 60), tires = (char)0;
			s.Serialize(ref pitch);
			s.Serialize(ref volume);
			s.Serialize(ref tires);
		}
	}
}
