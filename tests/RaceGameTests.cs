/*
 * Plays the race game through the engine's scripted player loop. Each test resets the loop, points
 * PlayerPrefs at its own temporary file and sets the menu to open at first start; disposal deletes
 * that file and resets both again. One test taps through the menu into a two-player race and
 * steers both cars by touch until the results screen shows. The other checks that a tiny track
 * maps a parameter's length back to about that parameter.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RaceGameTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets a fresh file and saved prefs
	/// never carry over.
	/// </summary>
	readonly string prefsFile = Path.Combine(Path.GetTempPath(), "racetests-" + Guid.NewGuid() + ".prefs");

	public RaceGameTests()
	{
		PlayerLoop.Reset();
		PlayerPrefs.FilePath = prefsFile;
		OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.FirstStart;
	}

	public void Dispose()
	{
		File.Delete(prefsFile);
		PlayerLoop.Reset();
		// The local game leaves the menu set to open at the next local game's setup.
		OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.FirstStart;
	}

	static string Text(string path)
	{
		return Commands.Find(path).GetComponent<TextMesh>().text;
	}

	// From the menu, both players touch Ready; then each holds Left or Right to steer toward the centre line a
	// little ahead of the car, for one lap.
	[Fact]
	public void TwoCarsRaceALapToTheFinish()
	{
		Scenes.Register();
		Commands c = new Commands();
		c.Start();
		foreach (string line in new[] { "tap Players2", "tap RaceGameButton", "tap Track0", "tap Play", "tap Ready", "tap Ready" })
			c.Execute(line);
		Assert.Equal("3", Singleton<CentralText>.Instance.Texts[0].text);
		RaceGame game = (RaceGame)UnityEngine.Object.FindObjectOfType(typeof(RaceGame));
		// One lap keeps the race within the frame limit below.
		game.Rounds = 1;
		VehicleControls[] pads = UnityEngine.Object.FindObjectsOfType(typeof(VehicleControls)).Cast<VehicleControls>().ToArray();
		CarPhysics[] cars = UnityEngine.Object.FindObjectsOfType(typeof(CarPhysics)).Cast<CarPhysics>().OrderBy(p => p.PlayerID).ToArray();
		GameResults results = Singleton<GameResults>.Instance;
		// Stops at 3000 frames, or as soon as the results' Continue button appears.
		for (int frame = 0; frame < 3000 && !results.ContinueButton.gameObject.activeSelf; frame++)
		{
			for (int i = 0; i < 2; i++)
			{
				// f is the car's forward direction; d points from the car to the track point 0.03
				// further along the spline.
				Vector3 f = cars[i].transform.rotation * Vector3.up, d = game.GetSpline().GetSplinePosition(cars[i].GetSplinePosition() + 0.03f) - cars[i].transform.position;
				// Signed angle from f to d: with f=(0,1) and d=(-1,1), cross is 1 and dot is 1,
				// giving 45°, so Left is held.
				float angle = Mathf.Atan2(f.x * d.y - f.y * d.x, f.x * d.x + f.y * d.y) * Mathf.Rad2Deg;
				// Each player and button has its own finger (10 to 13); within ±5° both are
				// released.
				foreach (var (button, finger, want) in new[] { (pads[i].Left, 10 + 2 * i, angle > 5f), (pads[i].Right, 11 + 2 * i, angle < -5f) })
				{
					if (want)
						Input.SetTouch(finger, Camera.main.WorldToScreenPoint(button.GetComponent<BoxCollider>().bounds.center));
					else
						Input.ReleaseTouch(finger);
				}
			}
			PlayerLoop.RunFrame(Commands.FrameTime);
		}
		Assert.True(results.ContinueButton.gameObject.activeSelf);
		Assert.Equal(new[] { "1.", "2." }, new[] { Text("Places/Place1"), Text("Places/Place2") });
		Assert.Equal(new[] { "Blue", "Red" }, new[] { Text("Names/Name1"), Text("Names/Name2") }.OrderBy(n => n));
		float first = float.Parse(Text("Scores/Score1"), CultureInfo.InvariantCulture), second = float.Parse(Text("Scores/Score2"), CultureInfo.InvariantCulture);
		// Requires 8 ≤ first ≤ second.
		Assert.InRange(first, 8f, second);
	}

	// A track so short that neighbouring entries of its length table differ by less than 0.01.
	[Fact]
	public void AShortTrackMapsLengthsBackToParameters()
	{
		RageSpline rs = new GameObject("TrackSpline").AddComponent<RageSpline>();
		foreach (Vector2 p in new[] { new Vector2(0f, 0f), new Vector2(0.05f, 0f), new Vector2(0.05f, 0.05f), new Vector2(0f, 0.05f) })
			rs.spline.points.Add(p);
		TrackSpline track = rs.gameObject.AddComponent<TrackSpline>();
		// One frame lets the component's start-up run before the query.
		PlayerLoop.RunFrame(Commands.FrameTime);
		Assert.InRange(track.GetParameterFromLength(track.GetLengthFromParameter(0.5f)), 0.4f, 0.6f);  // to within the table's steps
	}
}
