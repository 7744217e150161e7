using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using UnityEngine;

// Tablet Soccer prefabs of the local game scene: fields (goal 0 at +y, goal 1 at -y), player, balls, touch
// control, and the sound control that the soccer GUI elements bring into the scene.
public static partial class LocalGameScene
{
	// Field half-length to the goal line, half-width, goal depth and wall thickness, in unscaled field units.
	const float SoccerL = 32f, SoccerW = 22f, SoccerD = 6f, SoccerT = 4f;

	static partial void AddSoccerPrefabs(GARTANEX_GameCreator creator)
	{
		creator.SoccerGamePrefab_Field_BigGoals = SoccerField("SoccerFieldBigGoals", 11f);
		creator.SoccerGamePrefab_Field_SmallGoals = SoccerField("SoccerFieldSmallGoals", 6f);
		AudioClip hit = Clip("PlayerHit"), shot = Clip("BallShot");
		creator.EffectsAndSounds.AddRange(new Object[] { hit, shot });
		creator.SoccerGamePrefab_Player = PlayerLoop.CreatePrefab("SoccerPlayer", go =>
		{
			SoccerPlayer p = go.AddComponent<SoccerPlayer>();
			go.AddComponent<RageSpline>();
			SoccerBody(go, 5f, 1f, 0.3f);
			p.PlayerFigure = SceneKit.Child(go, "PlayerFigure");
			p.Capsule = SceneKit.Add<MeshRenderer>(p.PlayerFigure, "Capsule");
			p.Arrow = SceneKit.Add<RageSpline>(go, "Arrow").gameObject;
			p.PlayerSoundClip = hit;
		});
		creator.SoccerGamePrefab_Ball = SoccerBall("SoccerBall", 4f, shot);
		creator.SoccerGamePrefab_BallSmall = SoccerBall("SoccerBallSmall", 2.5f, shot);
		creator.SoccerGamePrefab_Control = PlayerLoop.CreatePrefab("SoccerControl", go =>
		{
			TouchField f = go.AddComponent<TouchField>();
			f.Size = 0.18f;
			f.CenterBorderDist = 0.2f;
			// The game scales the back to a tenth of the field size: its local +-10 is the touch square.
			GameObject back = f.TouchFieldBack = SceneKit.Add<RageSpline>(go, "TouchFieldBack").gameObject;
			f.TouchFieldBackBack = SceneKit.Add<RageSpline>(back, "TouchFieldBackBack");
			f.CenterText = SceneKit.Text(back, "CenterText", "");
			f.TopText = SceneKit.Text(back, "TopText", "", 0f, 6f);
			f.BottomText = SceneKit.Text(back, "BottomText", "", 0f, -6f);
			f.SoccerBallShotArea = SceneKit.Child(back, "SoccerBallShotArea");
			f.InvertButtonTop = SceneKit.Box(back, "InvertButtonTop", 7.5f, 8.5f, 3f, 3f);
			f.InvertButtonSide = SceneKit.Box(back, "InvertButtonSide", 8.5f, -7.5f, 3f, 3f);
			f.InvertButtonTickTop = SceneKit.Child(f.InvertButtonTop.gameObject, "InvertTick");
			f.InvertButtonTickSide = SceneKit.Child(f.InvertButtonSide.gameObject, "InvertTick");
			f.DemoFinger = SceneKit.Child(go, "DemoFinger");
		});
		creator.ClientGUIElements_SoccerGame.ToBeInstantiated.Add(PlayerLoop.CreatePrefab("SoccerSoundControl", go =>
		{
			SoccerSoundControl s = go.AddComponent<SoccerSoundControl>();
			s.AudienceLoop = go.AddComponent<AudioSource>();
			s.AudienceGoalClip = Clip("AudienceGoal");
			s.StartWhistle = Clip("StartWhistle");
		}));
	}

	// Walls with a mouth of half-width g at each end, behind it a goal: frame walls and a goal body (touched by
	// the ball a little behind the goal line). The game scales the field and the polygon coordinates.
	static GameObject SoccerField(string name, float g)
	{
		return PlayerLoop.CreatePrefab(name, go =>
		{
			float l = SoccerL, w = SoccerW, d = SoccerD, t = SoccerT;
			go.AddComponent<BoxCollider>().size = new Vector3(2f * w, 2f * (l + d), 10f);
			GameObject walls = SceneKit.Child(go, "Walls");
			walls.AddComponent<FSBodyComponent>().Type = BodyType.Static;
			List<Vector2[]> boxes = new List<Vector2[]> { Box(-w - t, -l - d - t, -w, l + d + t), Box(w, -l - d - t, w + t, l + d + t) };
			for (int id = 0; id < 2; id++)
			{
				float s = id == 0 ? 1f : -1f;
				boxes.AddRange(new[] { Box(-w, s * l, -g - t, s * (l + t)), Box(g + t, s * l, w, s * (l + t)), Box(-g - t, s * l, -g, s * (l + d + t)), Box(g, s * l, g + t, s * (l + d + t)), Box(-g - t, s * (l + d), g + t, s * (l + d + t)) });
				SoccerGoal goal = SceneKit.Add<SoccerGoal>(go, "SoccerGoal" + id, 0f, s * (l + d / 2f + 1f));
				goal.GoalID = id;
				goal.GoalMesh = SceneKit.Add<RageSpline>(goal.gameObject, "GoalMesh");
				goal.ColoredLines = new List<RageSpline> { SceneKit.Add<RageSpline>(goal.gameObject, "GoalLine") };
				GameObject body = SceneKit.Child(goal.gameObject, "GoalBody");
				body.AddComponent<FSBodyComponent>().Type = BodyType.Static;
				body.AddComponent<FSShapeComponent>().PolygonCoordinates = Box(-g, 1f - d / 2f, g, d / 2f - 1f);
			}
			foreach (Vector2[] b in boxes)
			{
				FSShapeComponent shape = SceneKit.Add<FSShapeComponent>(walls, "Wall");
				shape.PolygonCoordinates = b;
				shape.Restitution = 0.5f;
			}
		});
	}

	static GameObject SoccerBall(string name, float radius, AudioClip shot)
	{
		return PlayerLoop.CreatePrefab(name, go =>
		{
			SoccerBall b = go.AddComponent<SoccerBall>();
			SoccerBody(go, radius, 0.2f, 0.6f);
			b.SoccerBallModel = SceneKit.Child(go, "SoccerBallModel");
			b.ballShotClip = shot;
		});
	}

	static void SoccerBody(GameObject go, float radius, float density, float restitution)
	{
		go.AddComponent<FSBodyComponent>();
		FSShapeComponent s = go.AddComponent<FSShapeComponent>();
		s.CircleRadius = radius;
		s.Density = density;
		s.Restitution = restitution;
	}
}
