using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Tablet Soccer on the server, in the field's own (unscaled) frame of LocalGameScene's small-goal field: team 0 keeps
// goal 0 at +y, team 1 goal 1 at -y; players run to the aim of their touch field, push the ball, a release near the
// ball kicks it; a goal scores, the field resets; PointLimit or the time ends the game.
public class SoccerRoom : Room
{
	const float L = 32f, W = 22f, G = 6f, PlayerR = 5f, BallR = 2.5f;

	class Player
	{
		public int ID, Team, Local;
		public GameServer.Member Owner;
		public NetworkViewID Input;
		public Vector2 Pos, Home, Aim, Vel;
		public bool Touched, Ready, Bot;
	}

	readonly List<Player> players = new List<Player>();
	Vector2 ball, ballVel;
	readonly int[] goals = new int[2];
	bool running;
	float resetIn, textFor;
	const int BallID = 0;

	protected override float Rotation => 90f;
	float Scale => 1.2f + Mathf.Sqrt(TotalPlayers * 0.5f) * 0.5f;

	protected override void Setup()
	{
		int team = 0;
		foreach (GameServer.Member m in Players)
		{
			for (int i = 0; i < m.LocalPlayers; i++)
				players.Add(new Player { ID = players.Count + 1, Team = team % 2, Local = i, Owner = m });
			team++;
		}
		for (int t = 0; t < 2; t++)
			if (!players.Any(p => p.Team == t))
				players.Add(new Player { ID = players.Count + 1, Team = t, Bot = true, Ready = true });
		foreach (Player p in players)
		{
			List<Player> mates = players.Where(x => x.Team == p.Team).ToList();
			p.Home = new Vector2((mates.IndexOf(p) + 1f) / (mates.Count + 1f) * 2f * W - W, (p.Team == 0 ? 1f : -1f) * L * 0.5f);
		}
		Reset();
	}

	void Reset()
	{
		foreach (Player p in players)
		{
			p.Pos = p.Home;
			p.Vel = Vector2.zero;
		}
		ball = ballVel = Vector2.zero;
	}

	Color TeamColor(int team) => Colors[team];

	protected override void AddObjects(GameServer.Member m)
	{
		Net.RPC(m.Player, View, "Client_AddSoccerBall", BallID, (Vector3)ball, Quaternion.identity);
		foreach (Player p in players)
			Net.RPC(m.Player, View, "Client_AddSoccerPlayer", p.ID, (Vector3)p.Pos, Quaternion.identity, V(TeamColor(p.Team)), V(p.Local == 0 ? Color.black : Color.white));
	}

	protected override void AddControls(GameServer.Member m)
	{
		foreach (Player p in players.Where(p => p.Owner == m))
			Net.RPC(m.Player, View, "Client_AddInputControl", p.Local, new Vector3(p.Team, m.LocalPlayers > 1 ? 0.25f + 0.5f * p.Local : 0.5f, 0f), -90f + 180f * p.Team, V(TeamColor(p.Team)), V(p.Local == 0 ? Color.black : Color.white), p.ID, false);
	}

	void ToInput(Player p, string rpc, params object[] args)
	{
		if (p.Input != NetworkViewID.unassigned && !p.Owner.Left)
			Net.RPC(p.Owner.Player, p.Input, rpc, args);
	}

	void Texts(Player p, string centre)
	{
		ToInput(p, "Client_SetText", (int)TouchField.TextPosition.Top, goals[p.Team] + " : " + goals[1 - p.Team], true);
		ToInput(p, "Client_SetText", (int)TouchField.TextPosition.Center, centre ?? "", centre != null);
	}

	public override void Receive(NetworkServer.Message m)
	{
		if (m.Name == "Server_AddInputReceiver")
		{
			Player p = players.Find(x => x.Owner != null && x.Owner.Player == m.Sender && x.Local == (int)m.Args[1]);
			if (p == null)
				return;
			p.Input = (NetworkViewID)m.Args[0];
			ToInput(p, "Client_AllowToSendData");
			ToInput(p, "Client_SetMode", (int)(running ? TouchField.FieldMode.Playing : TouchField.FieldMode.Waiting_Start));
			Texts(p, running ? null : "Touch to start");
			return;
		}
		Player pl = players.Find(x => x.Input == m.View && x.Input != NetworkViewID.unassigned && x.Owner.Player == m.Sender);
		if (pl == null)
			return;
		if (m.Name == "Server_TouchFieldUntouched")
		{
			pl.Ready = true;
			Vector2 push = (Vector3)m.Args[0];
			if (running && (ball - pl.Pos).magnitude < PlayerR + BallR + 4f && push.magnitude > 0.05f)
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
		if (textFor > 0 && (textFor -= dt) <= 0)
			CentralText("", false);
		if (!running)
		{
			if (players.All(p => p.Ready || p.Owner != null && p.Owner.Left))
			{
				running = true;
				foreach (Player p in players)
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
		foreach (Player p in players)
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
			textFor = 2f;
			resetIn = 2f;
			ballVel = Vector2.zero;
			foreach (Player p in players)
				Texts(p, null);
		}
		if (goals.Max() >= Server.PointLimit || TimeLeft <= 0)
			End();
	}

	void End()
	{
		running = false;
		foreach (Player p in players)
			ToInput(p, "Client_SetMode", (int)TouchField.FieldMode.Waiting_Continue);
		CentralText(goals[0] == goals[1] ? "Draw!" : "Team " + (goals[0] > goals[1] ? Name(0) : Name(1)) + " wins!");
		Finish(Enumerable.Range(0, 2).Select(t => (Name(t), players.FirstOrDefault(p => p.Team == t && p.Owner != null)?.Owner.Uuid, TeamColor(t), goals[t] + " Goals", (float)goals[t], players.Any(p => p.Team == t && p.Owner != null) && players.Where(p => p.Team == t && p.Owner != null).All(p => p.Owner.Left))).ToList());
	}

	string Name(int team) => string.Join(" & ", players.Where(p => p.Team == team).Select(p => p.Bot ? "Bot" : p.Owner.Name).Distinct());

	protected override void WritePrefix(BitStream s)
	{
		char dist = (char)Mathf.RoundToInt(Mathf.Clamp01(Mathf.Min(L - ball.y, L + ball.y) / (2f * L)) * 200f);
		s.Serialize(ref dist);
	}

	protected override void WriteObjects(BitStream s)
	{
		float size = Mathf.Max(2f * W, 2f * (L + 6f)) * Scale;
		char count = (char)(players.Count + 1);
		s.Serialize(ref count);
		Header(s, BallID, 5);
		bool active = true;
		s.Serialize(ref active);
		WritePosition(s, ball, Vector2.zero, size);
		WriteAngle(s, 0f);
		foreach (Player p in players)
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
