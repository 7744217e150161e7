// Stand-in for the game server's tank game (part of the game-server stand-in, see GameServer.cs).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Tank Fight on the server: the map's allowed box, walls and start points come from the client's own map prefabs
// (LocalGameScene's builders); tanks turn to the input's direction angle and drive, shells fly straight and end at
// walls; a hit scores for the shooter's team and the hit tank comes back after 3 s; PointLimit or the time ends the game.
public class TankRoom : Room<TankRoom.Tank>
{
	public class Map
	{
		public Vector2 Center;
		public float Size;
		public Vector2 Half;
		public List<(Vector2 min, Vector2 max)> Walls = new List<(Vector2, Vector2)>();
		public List<Vector2> Starts = new List<Vector2>();
	}

	public class Tank : Vehicle
	{
		public float Angle, Target, Reload, Dead, NextBotMove;
		public bool Active, Forward, Back, Fire;
	}

	class Shell
	{
		public int ID;
		public Tank Owner;
		public Vector2 Pos, Vel;
		public float Age;
	}

	static List<Map> maps;
	Map map;
	readonly List<Shell> shells = new List<Shell>();
	// One-shot effects for the next state packet (ids of LocalGameScene's EffectsAndSounds: 0 explosion, 1 spawn particles, 3 fire sound, 4 shell explosion).
	readonly List<(short id, Vector2 pos)> effects = new List<(short, Vector2)>();
	int[] points;
	int nextShell = 10;

	// The map prefabs built once (as assets) with the example's builders.
	public static void LoadMaps()
	{
		if (maps != null)
			return;
		GARTANEX_GameCreator creator = null;
		PlayerLoop.CreatePrefab("ServerMaps", go => creator = LocalGameScene.Creator());
		maps = creator.TankFightGamePrefabs.Select(p =>
		{
			BoxCollider box = p.GetComponent<BoxCollider>();
			Map m = new Map { Center = box.center, Size = Mathf.Max(box.size.x, box.size.y), Half = box.size * 0.5f };
			foreach (FSShapeComponent s in p.GetComponentsInChildren<FSShapeComponent>(true))
			{
				Vector2 o = s.transform.position;
				m.Walls.Add((new Vector2(s.PolygonCoordinates.Min(v => v.x), s.PolygonCoordinates.Min(v => v.y)) + o, new Vector2(s.PolygonCoordinates.Max(v => v.x), s.PolygonCoordinates.Max(v => v.y)) + o));
			}
			foreach (TankStartPoint t in p.GetComponentsInChildren<TankStartPoint>(true))
				m.Starts.Add(t.transform.position);
			return m;
		}).ToList();
		RaceRoom.Load(creator.RaceGamePrefab_Tracks);
	}

	protected override void Setup()
	{
		LoadMaps();
		MapID = Mathf.Clamp(MapID, 0, maps.Count - 1);
		map = maps[MapID];
		int team = AddPlayers();
		while (Vehicles.Count < 2)
			AddBot(team++);
		points = new int[team];
	}

	protected override void AddObjects(GameServer.Member m)
	{
		foreach (Tank t in Vehicles)
			Net.RPC(m.Player, View, "Client_AddTank", t.ID, (Vector3)t.Pos, Quaternion.Euler(0f, 0f, t.Angle), V(TeamColor(t.Team)), V(t.Local == 0 ? Color.gray : Color.white));
		Net.RPC(m.Player, View, "Client_SetEngines", Running);
		if (!Running && !Finished)
			Net.RPC(m.Player, View, "Client_SetCentralText", "Touch Ready!", true, true, true, 1f);
	}

	string Score(int team) => points[team] + " of " + Server.PointLimit;

	protected override string InputReceiverRPC => "Server_AddTankFightInputReceiver";

	protected override void InputAdded(Tank t)
	{
		base.InputAdded(t);
		ToInput(t, "SetClientScoreText", Score(t.Team));
	}

	protected override void Receive(Tank tank, NetworkServer.Message m)
	{
		if (m.Name == "ClientClickedReady")
			tank.Ready = true;
		else if (m.Name == "ClientClickedFire")
			tank.Fire = true;
		else if (m.Name == "OnSerializeNetworkView")
		{
			m.Stream.Serialize(ref tank.Forward);
			m.Stream.Serialize(ref tank.Target);
			m.Stream.Serialize(ref tank.Back);
		}
	}

	protected override void Update(float dt)
	{
		if (!Running)
		{
			if (AllReady)
			{
				Running = true;
				foreach (Tank t in Vehicles)
					Spawn(t);
				ToAll("Client_SetEngines", true);
				CentralText("Go!");
				TextFor = 1.5f;
			}
			return;
		}
		TimeLeft -= dt;
		foreach (Tank t in Vehicles)
		{
			if (!t.Active)
			{
				if (t.Dead > 0 && (t.Dead -= dt) <= 0)
					Spawn(t);
				continue;
			}
			if (t.Bot)
				Bot(t, dt);
			float diff = Mathf.Repeat(t.Target - t.Angle + 180f, 360f) - 180f;
			t.Angle += Mathf.Clamp(diff, -160f * dt, 160f * dt);
			Vector2 dir = Quaternion.Euler(0f, 0f, t.Angle) * Vector3.up;
			if (Mathf.Abs(diff) < 25f && (t.Forward || t.Back))
				Move(t, dir * (t.Forward ? 17f : -15.6f) * dt);
			t.Reload -= dt;
			if (t.Fire && t.Reload <= 0)
			{
				t.Reload = TankPhysics.ReloadTime;
				Shell s = new Shell { ID = nextShell, Owner = t, Pos = t.Pos + dir * 6f, Vel = dir * 50f };
				nextShell = nextShell >= 250 ? 10 : nextShell + 1;
				shells.Add(s);
				ToAll("Client_AddShell", s.ID, (Vector3)s.Pos, V(TeamColor(t.Team)));
				effects.Add((3, t.Pos));
				if (!t.Bot)
					ToInput(t, "SetClientReloadTime", TankPhysics.ReloadTime);
			}
			t.Fire = false;
		}
		foreach (Shell s in shells.ToList())
		{
			s.Pos += s.Vel * dt;
			s.Age += dt;
			Tank hit = Vehicles.Find(t => t.Active && t != s.Owner && (t.Pos - s.Pos).magnitude < 4f);
			if (hit == null && s.Age < 4f && !Blocked(s.Pos, 0.5f))
				continue;
			shells.Remove(s);
			ToAll("Client_DestroyShell", s.ID, true);
			effects.Add((hit == null ? (short)4 : (short)0, s.Pos));
			if (hit == null)
				continue;
			hit.Active = false;
			hit.Dead = 3f;
			points[s.Owner.Team] += hit.Team == s.Owner.Team ? -1 : 1;
			foreach (Tank t in Vehicles.Where(t => t.Team == s.Owner.Team))
				ToInput(t, "SetClientScoreText", Score(t.Team));
		}
		if (points.Max() >= Server.PointLimit || TimeLeft <= 0)
			End();
	}

	void Bot(Tank t, float dt)
	{
		Tank enemy = Vehicles.Where(x => x.Active && x.Team != t.Team).OrderBy(x => (x.Pos - t.Pos).sqrMagnitude).FirstOrDefault();
		if ((t.NextBotMove -= dt) <= 0)
		{
			t.NextBotMove = 1f + Rnd() * 2f;
			t.Target = enemy != null && Rnd() < 0.5f ? Mathf.Atan2(-(enemy.Pos.x - t.Pos.x), enemy.Pos.y - t.Pos.y) * Mathf.Rad2Deg : Rnd() * 360f;
			t.Forward = Rnd() < 0.7f;
		}
		t.Fire = enemy != null && Rnd() < 0.3f * dt;
	}

	bool Blocked(Vector2 p, float r)
	{
		Vector2 half = map.Half - new Vector2(r, r);
		if (Mathf.Abs(p.x - map.Center.x) > half.x || Mathf.Abs(p.y - map.Center.y) > half.y)
			return true;
		return map.Walls.Any(w => p.x > w.min.x - r && p.x < w.max.x + r && p.y > w.min.y - r && p.y < w.max.y + r);
	}

	void Move(Tank t, Vector2 d)
	{
		foreach (Vector2 step in new[] { new Vector2(d.x, 0f), new Vector2(0f, d.y) })
			if (!Blocked(t.Pos + step, 3.5f) && !Vehicles.Any(o => o != t && o.Active && (o.Pos - t.Pos - step).magnitude < 7f))
				t.Pos += step;
	}

	void Spawn(Tank t)
	{
		List<Vector2> free = map.Starts.Where(p => Vehicles.All(o => o == t || !o.Active || (o.Pos - p).magnitude > 30f)).ToList();
		t.Pos = (free.Count > 0 ? free : map.Starts)[rng.Next(free.Count > 0 ? free.Count : map.Starts.Count)];
		Vector2 toCentre = map.Center - t.Pos;
		t.Angle = t.Target = Mathf.Atan2(-toCentre.x, toCentre.y) * Mathf.Rad2Deg;
		t.Active = true;
		t.Reload = 0f;
		effects.Add((1, t.Pos));
		ToAll("Client_SpawnTank", t.ID, (Vector3)t.Pos, Quaternion.Euler(0f, 0f, t.Angle));
		ToInput(t, "SetMode", (int)VehicleControls.Mode.Play);
	}

	void End()
	{
		Running = false;
		ToInputs("SetMode", (int)VehicleControls.Mode.Finished);
		ToAll("Client_SetEngines", false);
		int best = points.Max();
		List<Tank> heads = Vehicles.Where(t => t.Local == 0).ToList();
		CentralText(points.Count(p => p == best) > 1 ? "Draw!" : heads.First(t => points[t.Team] == best).Name + " wins!");
		Finish(heads.Select(t => (t.Name, t.Owner?.Uuid, TeamColor(t.Team), points[t.Team] + " Hits", (float)points[t.Team], t.Left)).ToList());
	}

	protected override void Sent() => effects.Clear();

	protected override void WriteObjects(BitStream s)
	{
		char count = (char)(Vehicles.Count + shells.Count + effects.Count);
		s.Serialize(ref count);
		foreach ((short id, Vector2 pos) e in effects)
		{
			Header(s, A42Game_OuputSync.NoOBjectID, 0);
			float delta = 0f, scale = 1f, pitch = 1f, ttl = 2f;
			short effect = e.id;
			Vector3 at = e.pos;
			s.Serialize(ref delta);
			s.Serialize(ref effect);
			s.Serialize(ref at);
			s.Serialize(ref scale);
			s.Serialize(ref pitch);
			s.Serialize(ref ttl);
		}
		foreach (Tank t in Vehicles)
		{
			Header(s, t.ID, 3);
			bool active = t.Active;
			s.Serialize(ref active);
			if (!active)
				continue;
			WritePosition(s, t.Pos, map.Center, map.Size);
			WriteAngle(s, t.Angle);
			char volume = (char)(t.Forward || t.Back ? 160 : 70), pitch = (char)(t.Forward || t.Back ? 128 : 64);
			s.Serialize(ref volume);
			s.Serialize(ref pitch);
		}
		foreach (Shell sh in shells)
		{
			Header(s, sh.ID, 2);
			bool active = true;
			s.Serialize(ref active);
			WritePosition(s, sh.Pos, map.Center, map.Size);
			WriteAngle(s, Mathf.Atan2(-sh.Vel.x, sh.Vel.y) * Mathf.Rad2Deg);
		}
	}
}
