using System.Collections.Generic;
using UnityEngine;

// The local game scene: camera, central text, results board, exit pusher, and the creator with the prefabs of
// all three games (TankPrefabs.cs, SoccerPrefabs.cs, RacePrefabs.cs); GARTANEX_LocalGame starts the chosen game.
// Meant for reuse by other builders: Gui, Creator, ControlPad, PadButton.
public static partial class LocalGameScene
{
	static partial void AddSoccerPrefabs(GARTANEX_GameCreator creator);
	static partial void AddRacePrefabs(GARTANEX_GameCreator creator);

	public static void Build()
	{
		Gui();
		Creator();
		new GameObject("LocalGame").AddComponent<GARTANEX_LocalGame>();
	}

	// The camera that follows the game (TwoPlayerFunCamera, touch state), with the central text, the results
	// board (rows Place1-4, Name1-4, Score1-4, buttons Restart and Continue) and the exit pusher riding on it.
	internal static Camera Gui()
	{
		Camera cam = SceneKit.Camera("Main Camera", 50f);
		GameObject go = cam.gameObject;
		go.transform.position = new Vector3(0f, 0f, -100f);
		go.AddComponent<MyTouchState>();
		go.AddComponent<TwoPlayerFunCamera>().VisibleObjects = new List<Transform>();

		CentralText central = SceneKit.Add<CentralText>(go, "CentralText");
		GameObject scale = SceneKit.Child(central.gameObject, "CentralTextScale");
		central.ScaleTransform = scale.transform;
		central.Texts = new List<TextMesh> { SceneKit.Text(scale, "CentralTextMesh", "") };
		central.ShadowBig = SceneKit.Child(scale, "ShadowBig");
		central.ShadowSmall = SceneKit.Child(scale, "ShadowSmall");

		GameResults results = SceneKit.Add<GameResults>(go, "GameResults");
		GameObject board = SceneKit.Child(results.gameObject, "Board", 0f, 10f);
		results.ScaleTransform = board.transform;
		results.PlacementParent = Rows(board, "Place", -40f);
		results.NameParent = Rows(board, "Name", -25f);
		results.GameResultParent = Rows(board, "Score", 5f);
		results.RankingPointsParent = Rows(board, "Ranking", 30f);
		results.DisconnectParent = Rows(board, "Left", 42f);
		results.FinalScaleMultiplier = 1f;
		results.FinalAnimationLength = 1f;
		results.RestartButton = PadButton(results.gameObject, "Restart", -20f, -30f, 30f, 12f);
		results.ContinueButton = PadButton(results.gameObject, "Continue", 20f, -30f, 30f, 12f);

		// Drag the pusher fully left and release it to leave the game.
		ExitPusher exit = SceneKit.Add<ExitPusher>(go, "ExitPusher", 0f, 44f);
		exit.Pusher = SceneKit.Text(exit.gameObject, "Pusher", "<< exit").gameObject;
		return cam;
	}

	static GameObject Rows(GameObject board, string name, float x)
	{
		GameObject parent = SceneKit.Child(board, name + "s", x, 0f);
		for (int i = 1; i <= 4; i++)
			SceneKit.Text(parent, name + i, "", 0f, 8f - 8f * i);
		return parent;
	}

	// The creator with every game's prefabs and effects (their order gives the effect ids, the same on every peer).
	internal static GARTANEX_GameCreator Creator()
	{
		GARTANEX_GameCreator creator = new GameObject("GameCreator").AddComponent<GARTANEX_GameCreator>();
		creator.ClientGUIElements_TankGame = GuiElements("TankGUI");
		creator.ClientGUIElements_SoccerGame = GuiElements("SoccerGUI");
		creator.ClientGUIElements_RaceGame = GuiElements("RaceGUI");
		AddTankPrefabs(creator);
		AddSoccerPrefabs(creator);
		AddRacePrefabs(creator);
		return creator;
	}

	static AwakeInstantiator GuiElements(string name)
	{
		AwakeInstantiator a = PlayerLoop.CreatePrefab(name).AddComponent<AwakeInstantiator>();
		a.ToBeInstantiated = new List<GameObject>();
		return a;
	}

	// A VehicleControls pad prefab, 36 units square, the player's edge at local -y; the game turns it and aligns
	// it to a screen corner. Tank pads also have Fire, Forward and Back.
	internal static GameObject ControlPad(string name, bool tank)
	{
		return PlayerLoop.CreatePrefab(name, go =>
		{
			VehicleControls vc = go.AddComponent<VehicleControls>();
			go.AddComponent<BoxCollider>().size = new Vector3(36f, 36f, 1f);
			go.AddComponent<ColliderButton>();
			vc.Ready = PadButton(go, "Ready", 0f, -4f, 24f, 12f);
			vc.Left = PadButton(go, "Left", -13f, -13f, 8f, 8f);
			vc.Right = PadButton(go, "Right", -4f, -13f, 8f, 8f);
			if (tank)
			{
				vc.Fire = PadButton(go, "Fire", 4f, -13f, 8f, 8f);
				vc.Back = PadButton(go, "Back", 13f, -13f, 8f, 8f);
				vc.Forward = PadButton(go, "Forward", 13f, -4f, 8f, 8f);
			}
			vc.InfoText = SceneKit.Text(go, "InfoText", "", 0f, 8f);
			vc.TimeText = SceneKit.Text(go, "TimeText", "", 0f, 14f);
			vc.TeamScoreText = new[] { SceneKit.Text(go, "TeamScore0", "", -12f, 14f), SceneKit.Text(go, "TeamScore1", "", 12f, 14f) };
			vc.DirectionControlMaxAngleVelocity = 180f;
			vc.DirectionControlAcceleration = 720f;
		});
	}

	// A touch button: box collider of the given size, with a RageSpline for its colours.
	internal static ColliderButton PadButton(GameObject parent, string name, float x, float y, float width, float height)
	{
		GameObject go = SceneKit.Box(parent, name, x, y, width, height).gameObject;
		go.AddComponent<RageSpline>();
		return go.AddComponent<ColliderButton>();
	}
}
