/*
 * Plays a local two-player tank game frame by frame at 0.02 s, pressing collider buttons through
 * simulated touches and steering player 0 with the arrow keys. Each frame, every pad waiting for
 * Ready is tapped. Tank 0 turns toward tank 1 and fires when aligned, until the results' Continue
 * button shows or 5000 frames pass. The results table and the Restart path are then checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TankGameTests
{
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			PlayerLoop.RunFrame(0.02f);
	}

	static void Tap(ColliderButton button)
	{
		// Touch id 7 is placed at the screen point of the button collider's centre. It is held for
		// one frame, then released, with two more frames for the release to take effect.
		Input.SetTouch(7, Camera.main.WorldToScreenPoint(button.GetComponent<BoxCollider>().bounds.center));
		Frames(1);
		Input.ReleaseTouch(7);
		Frames(2);
	}

	static void Key(KeyCode key, bool down)
	{
		if (down)
			Input.PressKey(key);
		else
			Input.ReleaseKey(key);
	}

	static string Text(string path)
	{
		return Commands.Find(path).GetComponent<TextMesh>().text;
	}

	// Both players touch Ready each round; player 0 turns with the arrow keys toward player 1 and fires.
	[Fact]
	public void OneTankShootsTheOtherToThePointLimit()
	{
		PlayerLoop.Reset();
		// Uses a fixed prefs file in the temp folder, so settings from earlier runs can carry
		// over.
		PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tank-test-prefs");
		Scenes.Register();
		GARTANEX_LocalGame.GameType = TwoPlayerFunGlobal.GameType.TankFight;
		GARTANEX_LocalGame.PlayMode = TwoPlayerFunSettings.PlayerFunMode.Two;
		GARTANEX_LocalGame.MapID = 0;
		GARTANEX_LocalGame.Tank_ReflectMode = false;
		Application.LoadLevel("LocalGameScene");
		Frames(5);
		VehicleControls[] pads = Object.FindObjectsOfType(typeof(VehicleControls)).Cast<VehicleControls>().ToArray();
		GameResults results = Singleton<GameResults>.Instance;
		for (int frame = 0; frame < 5000 && !results.ContinueButton.gameObject.activeSelf; frame++)
		{
			foreach (VehicleControls pad in pads.Where(p => p.GetMode() == VehicleControls.Mode.WaitReady))
				Tap(pad.Ready);
			TankPhysics[] tanks = Object.FindObjectsOfType(typeof(TankPhysics)).Cast<TankPhysics>().OrderBy(t => t.PlayerID).ToArray();
			float angle = 0f;
			if (tanks.Length == 2)
			{
				Vector3 f = tanks[0].transform.rotation * Vector3.up, d = tanks[1].transform.position - tanks[0].transform.position;
				// Signed angle from tank 0's facing (its up axis) to tank 1, as atan2 of the cross
				// and dot products. For example, a target straight to the left of the facing gives
				// +90, which presses LeftArrow.
				angle = Mathf.Atan2(f.x * d.y - f.y * d.x, f.x * d.x + f.y * d.y) * Mathf.Rad2Deg;
			}
			Key(KeyCode.LeftArrow, angle > 2f);
			Key(KeyCode.RightArrow, angle < -2f);
			// Fires only within a ±2° dead band, and only while pad 0 is in Play mode, so taps
			// during round changes are not sent as shots.
			if (tanks.Length == 2 && Mathf.Abs(angle) <= 2f && pads[0].GetMode() == VehicleControls.Mode.Play)
				Tap(pads[0].Fire);
			Frames(1);
		}
		// Releasing both keys keeps a held arrow from carrying into later frames.
		Key(KeyCode.LeftArrow, false);
		Key(KeyCode.RightArrow, false);
		string winner = TwoPlayerFunSettings.GetPlayerName(0);
		Assert.Equal("5 of 5", pads[0].InfoText.text);
		Assert.Equal(new[] { "1.", winner, "5 Rounds Won" }, new[] { Text("Places/Place1"), Text("Names/Name1"), Text("Scores/Score1") });
		Assert.Equal(new[] { "2.", TwoPlayerFunSettings.GetPlayerName(1), "0 Rounds Won" }, new[] { Text("Places/Place2"), Text("Names/Name2"), Text("Scores/Score2") });
		Tap(results.RestartButton);
		// Restart from the results returns the game to the Ready prompt.
		Assert.Equal("Touch Ready!", Singleton<CentralText>.Instance.Texts[0].text);
	}
}
