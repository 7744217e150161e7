using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SoccerGameTests
{
	// A finger (the desktop mouse, finger 0) goes down on the centre of a touch field, moves by (dx, dy) pixels and lifts.
	static void Drag(TouchField field, float dx, float dy)
	{
		Vector2 p = Camera.main.WorldToScreenPoint(field.TouchFieldBack.transform.position);
		for (int i = 0; i <= 10; i++)
		{
			Input.SetTouch(0, p + new Vector2(dx, dy) * (i / 10f));
			PlayerLoop.RunFrame(0.02f);
		}
		Input.ReleaseTouch(0);
		PlayerLoop.Run(0.6f, 0.02f);
	}

	// The crowd of an online game that starts well after launch, its game start arriving before the first frame.
	[Fact]
	public void CrowdSoundStepsTowardItsTargetsAfterALateStart()
	{
		PlayerLoop.Reset();
		PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soccer-test-prefs");
		PlayerLoop.Run(30f, 0.5f);
		SoccerSoundControl sound = new GameObject("SoccerSoundControl").AddComponent<SoccerSoundControl>();
		sound.AudienceLoop = sound.gameObject.AddComponent<AudioSource>();
		sound.StartWhistle = new AudioClip();
		sound.StartGame();
		PlayerLoop.Run(0.5f, 0.02f);
		Assert.InRange(sound.AudienceLoop.pitch, 0.9f, 1.1f);
		Assert.InRange(sound.AudienceLoop.volume, 0.01f, 0.1f);
	}

	// Two players, big goals: both touch to start, blue steps aside, red pushes the ball into blue's goal.
	[Fact]
	public void RedPushesTheBallIntoBluesGoal()
	{
		PlayerLoop.Reset();
		PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soccer-test-prefs");
		Scenes.Register();
		GARTANEX_LocalGame.GameType = TwoPlayerFunGlobal.GameType.Soccer;
		GARTANEX_LocalGame.PlayMode = TwoPlayerFunSettings.PlayerFunMode.Two;
		GARTANEX_LocalGame.Soccer_BallControlMode = false;
		Application.LoadLevel("LocalGameScene");
		PlayerLoop.Run(0.5f, 0.02f);
		TouchField[] fields = Object.FindObjectsOfType(typeof(TouchField)).Cast<TouchField>().OrderBy(f => f.ViewportPos.x).ToArray();
		Drag(fields[0], 0f, 0f);
		Drag(fields[1], 0f, 0f);
		Assert.All(fields, f => Assert.Equal(TouchField.FieldMode.Playing, f.GetMode()));
		Drag(fields[1], 0f, 150f);
		SoccerGoal red = Object.FindObjectsOfType(typeof(SoccerGoal)).Cast<SoccerGoal>().Single(g => g.GoalID == 0);
		for (int i = 0; i < 4 && red.Points == 0; i++)
			Drag(fields[0], 150f, 0f);
		string r = TwoPlayerFunSettings.GetPlayerName(0), b = TwoPlayerFunSettings.GetPlayerName(1);
		Assert.Equal(1, red.Points);
		Assert.Equal(r + " 1   " + b + " 0", fields[1].TopText.text);
		Assert.Equal(r + " scores!", Singleton<CentralText>.Instance.Texts[0].text);
		PlayerLoop.Run(1f, 0.02f);
		Assert.All(fields, f => Assert.Equal(TouchField.FieldMode.Waiting_Continue, f.GetMode()));
		Drag(fields[0], 0f, 0f);
		Drag(fields[1], 0f, 0f);
		Assert.All(fields, f => Assert.Equal(TouchField.FieldMode.Playing, f.GetMode()));
		Assert.True(((SoccerBall)Object.FindObjectOfType(typeof(SoccerBall))).transform.position.magnitude < 0.01f, "the ball is back on the centre spot");
	}
}
