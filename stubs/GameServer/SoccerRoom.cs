// Stand-in for the game server's soccer game (part of the game-server stand-in, see GameServer.cs).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Tablet Soccer on the server, in the field's own (unscaled) frame of LocalGameScene's small-goal field: team 0 keeps
// goal 0 at +y, team 1 goal 1 at -y; players run to the aim of their touch field, push the ball, a release near the
// ball kicks it; a goal scores, the field resets; PointLimit or the time ends the game.
public class SoccerRoom : Room<SoccerRoom.Player>
{
	const float L = 32f, W = 22f, G = 6f, PlayerR = 5f, BallR = 2.5f;

	public class Player : Vehicle
	{
		public Vector2 Home, Aim, Vel;
		public bool Touched;
	}

	Vector2 ball, ballVel;
	readonly int[] goals = new int[2];
	float resetIn;
	const int BallID = 0;

	protected override float Rotation => 90f;
	protected override int FirstID => 1;
	float Scale => 1.2f + Mathf.Sqrt(TotalPlayers * 0.5f) * 0.5f;

	protected override void Setup()
	{
		AddPlayers(2);
		for (int t = 0; t < 2; t++)
			if (!Vehicles.Any(p => p.Team == t))
				AddBot(t);
		foreach (Player p in Vehicles)
		{
			List<Player> mates = Vehicles.Where(x => x.Team == p.Team).ToList();
			p.Home = new Vector2((mates.IndexOf(p) + 1f) / (mates.Count + 1f) * 2f * W - W, (p.Team == 0 ? 1f : -1f) * L * 0.5f);
		}
		Reset();
	}

	void Reset()
	{
		foreach (Player p in Vehicles)
		{
			p.Pos = p.Home;
			p.Vel = Vector2.zero;
		}
		ball = ballVel = Vector2.zero;
	}

	protected override void AddObjects(GameServer.Member m)
	{
		Net.RPC(m.Player, View, "Client_AddSoccerBall", BallID, (Vector3)ball, Quaternion.identity);
		foreach (Player p in Vehicles)
			Net.RPC(m.Player, View, "Client_AddSoccerPlayer", p.ID, (Vector3)p.Pos, Quaternion.identity, V(TeamColor(p.Team)), V(p.Local == 0 ? Color.black : Color.white));
	}

	protected override object[] Controls(Player p) => new object[] { p.Local, new Vector3(p.Team, p.Owner.LocalPlayers > 1 ? 0.25f + 0.5f * p.Local : 0.5f, 0f), -90f + 180f * p.Team, V(TeamColor(p.Team)), V(p.Local == 0 ? Color.black : Color.white), p.ID, false };

	void Texts(Player p, string centre)
	{
		ToInput(p, "Client_SetText", (int)TouchField.TextPosition.Top, goals[p.Team] + " : " + goals[1 - p.Team], true);
		ToInput(p, "Client_SetText", (int)TouchField.TextPosition.Center, centre ?? "", centre != null);
	}

	protected override void InputAdded(Player p)
	{
		ToInput(p, "Client_SetMode", (int)(Running ? TouchField.FieldMode.Playing : TouchField.FieldMode.Waiting_Start));
		Texts(p, Running ? null : "Touch to start");
	}

	protected override void Receive(Player pl, NetworkServer.Message m)
	{
		if (m.Name == "Server_TouchFieldUntouched")
		{
			pl.Ready = true;
			Vector2 push = (Vector3)m.Args[0];
			if (Running && (ball - pl.Pos).magnitude < PlayerR + BallR + 4f && push.magnitude > 0.05f)
				ballVel = push.normalized * 70f;
		}
		else if (m.Name == "OnSerializeNetworkView")
		{
			short a = 0, b = 0;
			bool shot = false;
			m.Stream.Serialize(ref a);
			m.Stream.Serialize(ref b);
			m.Stream.Serialize(ref pl.Touched);
			m.Stream.Serialize(ref shot);
			pl.Aim = new Vector2(a, b) / 20f;
			pl.Ready |= pl.Touched;
		}
	}

	protected override void Update(float dt)
	{
		if (!Running)
		{
			if (AllReady)
			{
				Running = true;
				foreach (Player p in Vehicles)
				{
					ToInput(p, "Client_SetMode", (int)TouchField.FieldMode.Playing);
					Texts(p, null);
				}
				ToAll("Client_StartGameSound");
			}
			return;
		}
		TimeLeft -= dt;
		if (resetIn > 0)
		{
			if ((resetIn -= dt) <= 0)
				Reset();
			return;
		}
		foreach (Player p in Vehicles)
		{
			if (p.Bot)
			{
				Vector2 behind = ball + new Vector2(0f, p.Team == 0 ? 4f : -4f);
				p.Aim = (behind - p.Pos).normalized;
				p.Touched = true;
			}
			Vector2 aim = p.Aim.magnitude > 1f ? p.Aim.normalized : p.Aim;
			p.Vel = p.Touched ? aim * 30f : p.Vel * Mathf.Max(0f, 1f - 5f * dt);
			p.Pos += p.Vel * dt;
			p.Pos = new Vector2(Mathf.Clamp(p.Pos.x, -W + PlayerR, W - PlayerR), Mathf.Clamp(p.Pos.y, -L + PlayerR, L - PlayerR));
			Vector2 d = ball - p.Pos;
			if (d.magnitude < PlayerR + BallR && d.magnitude > 0.01f)
			{
				Vector2 n = d.normalized;
				ball = p.Pos + n * (PlayerR + BallR);
				ballVel = n * Mathf.Max(Vector2.Dot(ballVel, n), Vector2.Dot(p.Vel, n) + 10f) + (ballVel - n * Vector2.Dot(ballVel, n));
			}
		}
		ball += ballVel * dt;
		ballVel *= Mathf.Max(0f, 1f - 0.8f * dt);
		if (Mathf.Abs(ball.x) > W - BallR)
		{
			ball.x = Mathf.Sign(ball.x) * (W - BallR);
			ballVel.x = -ballVel.x * 0.6f;
		}
		if (Mathf.Abs(ball.y) > L - BallR && Mathf.Abs(ball.x) > G - BallR)
		{
			ball.y = Mathf.Sign(ball.y) * (L - BallR);
			ballVel.y = -ballVel.y * 0.6f;
		}
		if (Mathf.Abs(ball.y) > L + BallR)
		{
			int scorer = ball.y > 0 ? 1 : 0;
			goals[scorer]++;
			ToAll("Client_PlayGoalSound");
			CentralText("Goal!");
			TextFor = 2f;
			resetIn = 2f;
			ballVel = Vector2.zero;
			foreach (Player p in Vehicles)
				Texts(p, null);
		}
		if (goals.Max() >= Server.PointLimit || TimeLeft <= 0)
			End();
	}

	void End()
	{
		Running = false;
		ToInputs("Client_SetMode", (int)TouchField.FieldMode.Waiting_Continue);
		CentralText(goals[0] == goals[1] ? "Draw!" : "Team " + (goals[0] > goals[1] ? Name(0) : Name(1)) + " wins!");
		Finish(Enumerable.Range(0, 2).Select(t => (Name(t), Vehicles.FirstOrDefault(p => p.Team == t && p.Owner != null)?.Owner.Uuid, TeamColor(t), goals[t] + " Goals", (float)goals[t], Vehicles.Any(p => p.Team == t && p.Owner != null) && Vehicles.Where(p => p.Team == t && p.Owner != null).All(p => p.Owner.Left))).ToList());
	}

	string Name(int team) => string.Join(" & ", Vehicles.Where(p => p.Team == team).Select(p => p.Bot ? "Bot" : p.Owner.Name).Distinct());

	protected override void WritePrefix(BitStream s)
	{
		char dist = (char)Mathf.RoundToInt(Mathf.Clamp01(Mathf.Min(L - ball.y, L + ball.y) / (2f * L)) * 200f);
		s.Serialize(ref dist);
	}

	protected override void WriteObjects(BitStream s)
	{
		float size = Mathf.Max(2f * W, 2f * (L + 6f)) * Scale;
		char count = (char)(Vehicles.Count + 1);
		s.Serialize(ref count);
		Header(s, BallID, 5);
		bool active = true;
		s.Serialize(ref active);
		WritePosition(s, ball, Vector2.zero, size);
		WriteAngle(s, 0f);
		foreach (Player p in Vehicles)
		{
			Header(s, p.ID, 4);
			s.Serialize(ref active);
			WritePosition(s, p.Pos, Vector2.zero, size);
			WriteAngle(s, 0f);
			short ax = (short)Mathf.RoundToInt(p.Aim.x * 20f), ay = (short)Mathf.RoundToInt(p.Aim.y * 20f);
			bool shot = false;
			Quaternion figure = Quaternion.Euler(0f, 0f, Mathf.Atan2(-p.Vel.x, p.Vel.y) * Mathf.Rad2Deg);
			s.Serialize(ref ax);
			s.Serialize(ref ay);
			s.Serialize(ref p.Touched);
			s.Serialize(ref shot);
			s.Serialize(ref figure);
		}
	}
}
