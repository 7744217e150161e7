using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[Collection("Engine")]
public class RaceGameTests : IDisposable
{
	readonly string prefsFile = Path.Combine(Path.GetTempPath(), "racetests-" + Guid.NewGuid() + ".prefs");
	readonly ITestOutputHelper o;

	public RaceGameTests(ITestOutputHelper o)
	{
		this.o = o;
		PlayerLoop.Reset();
		PlayerPrefs.FilePath = prefsFile;
	}

	public void Dispose()
	{
		File.Delete(prefsFile);
		PlayerLoop.Reset();
	}

	static void Touch(int finger, ColliderButton b, bool down)
	{
		if (down)
			Input.SetTouch(finger, Camera.main.WorldToScreenPoint(b.GetComponent<BoxCollider>().bounds.center));
		else
			Input.ReleaseTouch(finger);
	}

	static string Text(string path)
	{
		return Commands.Find(path).GetComponent<TextMesh>().text;
	}

	// Both players touch Ready; each car then steers toward the centre line a little ahead of it, one lap.
	[Fact]
	public void TwoCarsDriveALapToTheFinish()
	{
		Scenes.Register();
		Commands c = new Commands();
		c.Start();
		foreach (string line in new[] { "tap Players2", "tap RaceGameButton", "tap Play" })
			c.Execute(line);
		RaceGame game = (RaceGame)UnityEngine.Object.FindObjectOfType(typeof(RaceGame));
		game.Rounds = 1;
		VehicleControls[] pads = UnityEngine.Object.FindObjectsOfType(typeof(VehicleControls)).Cast<VehicleControls>().ToArray();
		CarPhysics[] cars = UnityEngine.Object.FindObjectsOfType(typeof(CarPhysics)).Cast<CarPhysics>().OrderBy(p => p.PlayerID).ToArray();
		foreach (VehicleControls pad in pads)
		{
			Touch(1, pad.Ready, true);
			PlayerLoop.RunFrame(Commands.FrameTime);
			Touch(1, pad.Ready, false);
			PlayerLoop.Run(0.1f, Commands.FrameTime);
		}
		Assert.Equal("3", Singleton<CentralText>.Instance.Texts[0].text);
		GameResults results = Singleton<GameResults>.Instance;
		bool[] held = new bool[4];
		for (int frame = 0; frame < 3000 && !results.ContinueButton.gameObject.activeSelf; frame++)
		{
			for (int i = 0; i < 2; i++)
			{
				CarPhysics car = cars[i];
				Vector3 f = car.transform.rotation * Vector3.up, d = game.GetSpline().GetSplinePosition(car.GetSplinePosition() + 0.03f) - car.transform.position;
				float angle = Mathf.Atan2(f.x * d.y - f.y * d.x, f.x * d.x + f.y * d.y) * Mathf.Rad2Deg;
				bool[] want = { angle > 5f, angle < -5f };
				for (int k = 0; k < 2; k++)
				{
					int finger = 10 + 2 * i + k;
					if (want[k] || held[finger - 10])
						Touch(finger, k == 0 ? pads[i].Left : pads[i].Right, want[k]);
					held[finger - 10] = want[k];
				}
			}
			PlayerLoop.RunFrame(Commands.FrameTime);
			if (frame % 30 == 0)
				o.WriteLine(frame + " " + string.Join(" ", cars.Select(x => x.transform.position.x.ToString("0.0") + "," + x.transform.position.y.ToString("0.0") + " t" + x.GetSplinePosition().ToString("0.000") + " " + pads[x.PlayerID].InfoText.text)));
		}
		o.WriteLine(c.Execute("show"));
		Assert.True(results.ContinueButton.gameObject.activeSelf);
		Assert.Equal("1.", Text("Places/Place1"));
		Assert.Equal("2.", Text("Places/Place2"));
	}
}
