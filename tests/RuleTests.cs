/*
 * Checks rules held by the game's own classes without scenes or servers: prefs-backed settings and
 * timers, ASHelper view maths, CameraFitter scaling, A42GameResultHelper placements, sync-object
 * packet decoding, and MessageRoot through the encrypted stream. Each test instance has its own
 * temp prefs file named with a Guid, and PlayerLoop is reset on construction and disposal.
 * ReloadPrefs is what shows a value was persisted: anything not yet written to the file is gone
 * after it. Private and internal members are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The rules carried by the game's own classes: settings and timers, maths, results, packet
// decoding and the main-server message format.
[Collection("Engine")]
public class RuleTests : IDisposable
{
	readonly string prefsFile = Path.Combine(Path.GetTempPath(), "ruletests-" + Guid.NewGuid() + ".prefs");

	public RuleTests() { PlayerLoop.Reset(); ReloadPrefs(); }
	public void Dispose() { File.Delete(prefsFile); PlayerLoop.Reset(); }
	// Forgets the in-memory values, so the next read comes from the file.
	void ReloadPrefs() { PlayerPrefs.FilePath = prefsFile; }

	[Fact]
	public void SettingsSurviveAReloadFromThePrefsFile()
	{
		// With an empty prefs file, these reads return the defaults passed in.
		Assert.True(TwoPlayerFunSettings.GetCheckBox("Settings_Tank_ReflectShots", true));
		Assert.True(TwoPlayerFunSettings.GetSoundOn());
		Assert.Equal("Track1", TwoPlayerFunSettings.GetPFListIdentifier("Race_Tracks", "Track1"));

		TwoPlayerFunSettings.SetCheckBox("Settings_Tank_ReflectShots", false);
		TwoPlayerFunSettings.SetCheckBox("Settings_Soccer_BallControl", true);
		TwoPlayerFunSettings.SetPFListIdentifier("Race_Tracks", "Track3");
		TwoPlayerFunSettings.SavePlayerFunPopupValue("Speed", 2);
		TwoPlayerFunSettings.SetVolume(0f);
		// Saving before the reload puts the values into the file; the reads that follow come from
		// there.
		MyPlayerPrefs.Save();
		ReloadPrefs();

		Assert.False(TwoPlayerFunSettings.GetCheckBox("Settings_Tank_ReflectShots", true));
		Assert.True(TwoPlayerFunSettings.GetCheckBox("Settings_Soccer_BallControl", false));
		Assert.Equal("Track3", TwoPlayerFunSettings.GetPFListIdentifier("Race_Tracks", "Track1"));
		Assert.Equal(2, TwoPlayerFunSettings.LoadPlayerFunPopupValue("Speed", 0));
		// A volume of 0 is what makes GetSoundOn report false.
		Assert.False(TwoPlayerFunSettings.GetSoundOn());
	}

	[Fact]
	public void RateTimerCountsDownPlayTimeUntilRatingIsDone()
	{
		Assert.True(TwoPlayerFunSettings.GetRateTimer() > 10f, "a fresh install is not asked to rate at once");
		// Starts at 300 s. The first UpdateRateTime marks the moment, and after 100 s of loop time
		// the next call counts 100 s, leaving 200.
		TwoPlayerFunSettings.ResetRateTimer(5 * 60);
		TwoPlayerFunSettings.UpdateRateTime();
		PlayerLoop.Run(100f, 0.5f);
		TwoPlayerFunSettings.UpdateRateTime();
		TwoPlayerFunSettings.UpdateRateTime();  // the same moment is counted once
		Assert.Equal(200f, TwoPlayerFunSettings.GetRateTimer(), 2);
		PlayerLoop.Run(250f, 0.5f);
		TwoPlayerFunSettings.UpdateRateTime();
		ReloadPrefs();
		// Another 250 s gives 200 - 250 = -50. The value survives a reload without an explicit
		// Save.
		Assert.Equal(-50f, TwoPlayerFunSettings.GetRateTimer(), 2);  // below 0: the menu asks

		TwoPlayerFunSettings.SetRatingDone();
		PlayerLoop.Run(100f, 0.5f);
		TwoPlayerFunSettings.UpdateRateTime();
		ReloadPrefs();
		Assert.True(TwoPlayerFunSettings.IsRatingDone());
		// After SetRatingDone, 100 s more play does not pull the timer below 10.
		Assert.True(TwoPlayerFunSettings.GetRateTimer() >= 10f, "never due again, and ads are not held back");
	}

	[Fact]
	public void SpecialOfferTimerAndStartDaysCountUpUntilReset()
	{
		TwoPlayerFunSettings.UpdateSpecialOfferTime();
		PlayerLoop.Run(2500f, 0.5f);
		TwoPlayerFunSettings.UpdateSpecialOfferTime();
		TwoPlayerFunSettings.IncSpecialOfferCounter();
		ReloadPrefs();
		// Unlike the rate timer, this one counts up: 2500 s of loop time reads back as 2500 after
		// the reload.
		Assert.Equal(2500f, TwoPlayerFunSettings.GetSpecialOfferTimer(), 2);
		Assert.Equal(1, TwoPlayerFunSettings.GetSpecialOfferCount());
		TwoPlayerFunSettings.ResetSpecialOfferTimer();
		Assert.Equal(0f, TwoPlayerFunSettings.GetSpecialOfferTimer());

		TwoPlayerFunSettings.UpdateStartDayCount();
		TwoPlayerFunSettings.UpdateStartDayCount();
		Assert.Equal(1, TwoPlayerFunSettings.GetStartDays());  // once a day
		// Backdating the stored day by one in yyyy-MM-dd form makes the next update count a new
		// day.
		MyPlayerPrefs.SetString("LastStartDay", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
		TwoPlayerFunSettings.UpdateStartDayCount();
		Assert.Equal(2, TwoPlayerFunSettings.GetStartDays());
		TwoPlayerFunSettings.ResetStartDayCounter();
		Assert.Equal(0, TwoPlayerFunSettings.GetStartDays());
	}

	[Fact]
	public void ASHelperMapsOrthoSizesViewsAndCurves()
	{
		(Screen.width, Screen.height) = (1024, 768);
		// At 1024x768 the aspect is 4/3. The camera sits at (3, 4) with orthographic size 5.
		Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
		cam.orthographicSize = 5f;
		cam.transform.position = new Vector3(3f, 4f, -10f);

		// Size 5 gives a view height of 2 * 5 = 10 and a width of 10 * 4/3 = 40/3. The inverse
		// calls map these back to 5.
		Assert.Equal(10f, ASHelper.OrthoSize2ViewHeight(5f), 4);
		Assert.Equal(40f / 3f, ASHelper.OrthoSize2ViewWidth(5f), 4);
		Assert.Equal(5f, ASHelper.ViewHeight2OrthoSize(10f), 4);
		Assert.Equal(5f, ASHelper.ViewWidth2OrthoSize(40f / 3f), 4);
		// Viewport (1, 0) is the bottom-right corner: x = 3 + 20/3, y = 4 - 5 = -1, on the z 0
		// plane.
		Near(new Vector3(3f + 20f / 3f, -1f, 0f), ASHelper.Viewport2GamePlane(new Vector2(1f, 0f)));
		// Each component is clamped on its own: -1 rises to 0, 10 falls to 9, and 2 stays.
		Assert.Equal(new Vector3(0f, 2f, 9f), ASHelper.Clamp3(new Vector3(-1f, 2f, 10f), Vector3.zero, new Vector3(5f, 5f, 9f)));

		// Inputs outside 0 to 1 are clamped, and 0.5 maps to itself. The next line checks the S
		// shape: below the line under 0.5, above it over 0.5.
		Assert.Equal(new[] { 0f, 0f, 0.5f, 1f, 1f }, Array.ConvertAll(new[] { -1f, 0f, 0.5f, 1f, 3f }, ASHelper.Sigmoid));
		Assert.True(ASHelper.Sigmoid(0.25f) < 0.25f && ASHelper.Sigmoid(0.75f) > 0.75f);

		// Sorting must give 0 to 7 exactly once each.
		int[] p = ASHelper.CreateRandomPermutation(8);
		Array.Sort(p);
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, p);  // each start place once
	}

	// A screen region below a small one at its top; an object beside the small region is pulled in until it
	// touches the region its ray toward the centre hits, whatever the region it misses.
	[Fact]
	public void CameraFitterShrinksTheScaleToTheNearestRegionHit()
	{
		Transform outside = new GameObject("Outside").transform, inside = new GameObject("Inside").transform;
		outside.position = new Vector3(4f, 6f, 0f);
		inside.position = new Vector3(-4f, -6f, 0f);
		// The large region spans y -5 to 5 and the small one y 7 to 9 around x 0. At x 4, Outside
		// lies beside the small region, not within it.
		var fitter = new CameraFitter(new[] { new Bounds(Vector3.zero, new Vector3(10f, 10f, 0f)), new Bounds(new Vector3(0f, 8f, 0f), new Vector3(2f, 2f, 0f)) },
			new HashSet<Transform> { outside, inside });
		Vector3 pos = Vector3.one;
		float scale = 0f;
		// Both arguments are outputs: the starting position of one and scale of 0 are replaced.
		fitter.GetRecommendedCamPos(ref pos, ref scale);
		Near(Vector3.zero, pos);
		Assert.Equal(0.5f, scale, 3);  // 7/6 to fit the height, times 3/7 of the ray left outside
	}

	[Fact]
	public void ResultsShareTiedPlacesAndRankDisconnectsLast()
	{
		// The results helper is built with null arguments; these calls need neither.
		var results = new A42GameResultHelper(null, null);
		for (int t = 0; t < 4; t++)
			results.AddOrSetTeam(t, Color.red);
		foreach (var (uuid, team) in new[] { ("a1", 0), ("a2", 0), ("b", 1), ("c", 2), ("d", 3) })
			results.AddOrSetClient(uuid.ToUpper(), uuid, team);
		results.SetEarlyDisconnect("a2");  // a team mate stays: the team plays on
		results.SetEarlyDisconnect("d");   // the whole team left
		foreach (var (team, goals) in new[] { (0, 10), (1, 10), (2, 5), (3, 99) })
			results.SetFinalTeamResult(team, goals + " Goals", goals);
		results.SetEarlyDisconnect("c");   // leaving after the team finished is no disconnect
		Assert.False(results.IsTeamEarlyDisconnected(0));
		Assert.True(results.IsTeamEarlyDisconnected(3));

		// Runs the private method that fills Placement and RankingPoints, then reads them from the
		// private clients field.
		typeof(A42GameResultHelper).GetMethod("UpdateRankingPointsAndPlacements", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(results, null);
		var clients = (Dictionary<string, A42GameResultHelper.TeamClient>)typeof(A42GameResultHelper)
			.GetField("clients", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(results);
		// Beating a team scores 1, a tie 0.5, divided by the 3 other teams; leavers get -1.
		foreach (var (uuid, place, points) in new[] { ("a1", 1, 2.5f / 3), ("a2", 4, -1f), ("b", 1, 2.5f / 3), ("c", 3, 1f / 3), ("d", 4, -1f) })
		{
			Assert.Equal(place, clients[uuid].Placement);
			Assert.Equal(points, clients[uuid].RankingPoints, 4);
		}
	}

	// A state stream as the host writes it, in the order the client's output sync reads it.
	static BitStream Packet(params object[] values)
	{
		var s = new BitStream(true);
		foreach (object v in values)
			switch (v)
			{
				case bool b: s.Serialize(ref b); break;
				case char c: s.Serialize(ref c); break;
				case short h: s.Serialize(ref h); break;
				case Quaternion q: s.Serialize(ref q); break;
				// An unsupported type fails at once, naming the type.
				default: throw new ArgumentException(v.GetType().Name);
			}
		return new BitStream(s.ToArray());
	}

	/// <summary>
	/// Vectors count as equal within a distance of 0.01.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);

	[Fact]
	public void SoccerPacketsDecodeRelativeToTheTurnedField()
	{
		GameObject field = new GameObject("Field");
		BoxCollider box = field.AddComponent<BoxCollider>();
		box.size = new Vector3(10f, 10f, 1f);
		// The field is turned 90°, so the asserted local positions are in the field's own frame,
		// not the world's.
		field.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		SoccerPlayer player = new GameObject("Player").AddComponent<SoccerPlayer>();
		GameObject ball = new GameObject("Ball");
		player.transform.parent = ball.transform.parent = field.transform;
		var playerSync = new SoccerPlayerSync(player.gameObject, 1, field.transform.position, box);
		var ballSync = new SoccerBallSync(ball, 2, field.transform.position, box);
		Quaternion lean = Quaternion.Euler(0f, 0f, 30f);

		BitStream s = Packet(
			true, (short)2999, (short)0, (short)750, (short)11, (short)-20, true, false, lean,
			true, (short)1, (short)2, (short)3, (short)4, (short)5, true, true, lean,  // an object the client does not know yet
			true, (short)1500, (short)2999, (short)0);
		playerSync.Read(s, 1.0);
		// The record for type 4 is read by a fresh object of that type, which consumes its values
		// so the ball sync reads its own record next.
		SyncObjectBase.CreateInstanceOfType((char)4, field.transform.position, box).Read(s, 1.0);
		ballSync.Read(s, 1.0);
		playerSync.UpdateInterpolation(1.0);
		ballSync.UpdateInterpolation(1.0);

		// On the 10-wide box, 2999 and 0 land on the edges +5 and -5; the ball's 1500 lands at the
		// centre.
		Near(new Vector3(5f, -5f, 0f), player.transform.localPosition);
		Assert.Equal(90f, player.transform.localRotation.eulerAngles.z, 0);
		Near(new Vector3(0.55f, -1f, 0f), player.controllerAim);
		Assert.True(player.controllerIsTouched);
		Assert.False(player.controllerIsInShotAimMode);
		Assert.True(lean == player.simulatedFigureRotation);
		Near(new Vector3(0f, 5f, 0f), ball.transform.localPosition);
	}

	[Fact]
	public void RaceCarPacketsInterpolatePoseAndSoundAndDropLatePackets()
	{
		GameObject track = new GameObject("Track");
		// The track is centred at x 100 and is 20 wide, so x spans 90 to 110.
		track.transform.position = new Vector3(100f, 0f, 0f);
		BoxCollider box = track.AddComponent<BoxCollider>();
		box.size = new Vector3(20f, 10f, 1f);
		CarPhysics car = new GameObject("Car").AddComponent<CarPhysics>();
		var sync = new RaceCarSync(car.gameObject, 1, track.transform.position, box);

		BitStream s = Packet(
			true, (short)0, (short)0, (short)0, (char)255, (char)0, (char)51,
			true, (short)2999, (short)2999, (short)0, (char)0, (char)255, (char)255,  // older than the last one
			true, (short)1, (short)2, (short)3, (char)4, (char)5, (char)6,  // cars the client does not know yet;
			false,                                                           // an inactive one carries nothing more
			true, (short)2999, (short)0, (short)0, (char)0, (char)255, (char)51);
		sync.Read(s, 1.0);
		// This record is stamped 0.5, earlier than the 1.0 already read, so it does not change the
		// pose.
		sync.Read(s, 0.5);
		SyncObjectBase.CreateInstanceOfType((char)6, track.transform.position, box).Read(s, 1.0);
		// Two unknown records are skipped through fresh type 6 objects. The second starts with
		// false and so carries no further values.
		SyncObjectBase.CreateInstanceOfType((char)6, track.transform.position, box).Read(s, 1.0);
		sync.Read(s, 2.0);
		// At 1.5 the car sits halfway between the states stamped 1.0 and 2.0.
		sync.UpdateInterpolation(1.5);

		Near(new Vector3(100f, -10f, 0f), car.transform.position);  // halfway from x 90 to 110
		Assert.Equal(1.5f, car.enginePitch, 3);
		// The engine volume byte goes from 0 to 255 and lands halfway at 0.5. The tire byte is 51
		// at both ends and stays at 0.2.
		Assert.Equal(0.5f, car.engineVolume, 3);
		Assert.Equal(0.2f, car.tireVolume, 3);
		Assert.True(car.gameObject.activeSelf);
	}

	// The game's own EncryptStream (internal): the client's and, with the same seed, the server's side.
	static Stream Crypt(int seed, Stream inner) => (Stream)Activator.CreateInstance(typeof(MessageRoot).Assembly.GetType("EncryptStream", true), seed, inner);

	[Fact]
	public void MessagesRoundTripThroughTheEncryptedStream()
	{
		var request = new MessageRoot("RequestGame")
		{
			Data = new Dictionary<string, object>
			{
				["Zone"] = "Europe", ["LocalPlayerCount"] = "2", ["Empty"] = "",
				["Nested"] = new List<object> { "a", null, new Dictionary<string, object> { ["x"] = "y" }, new List<object>() },
			},
		};
		var wire = new MemoryStream();
		// Client and server streams must use the same seed, or the reader cannot descramble. Both
		// messages go through one writer, so the second follows the first in the same stream.
		var writer = new BinaryWriter(Crypt(42424242, wire));
		request.Write(writer);
		new MessageRoot("ResetRankings").Write(writer);
		writer.Flush();

		var plain = new MemoryStream();
		request.Write(new BinaryWriter(plain));
		// The first bytes on the wire must differ from the plain encoding of the same request.
		Assert.NotEqual(plain.ToArray(), wire.ToArray()[..(int)plain.Length]);

		var reader = new BinaryReader(Crypt(42424242, new MemoryStream(wire.ToArray())));
		MessageRoot first = MessageRoot.Read(reader), second = MessageRoot.Read(reader);
		Assert.Equal("RequestGame", first.MessageName);
		// The data includes an empty string, a null list item, a nested dictionary and an empty
		// list, and all must come back equal.
		Assert.Equal(request.Data, first.Data);
		Assert.Equal("ResetRankings", second.MessageName);
		Assert.Null(second.Data);
		// The two reads must use up exactly every byte written, leaving nothing over.
		Assert.Equal(wire.Length, reader.BaseStream.Position);

		// The asynchronous calls scramble and descramble as the plain ones do.
		byte[] bytes = plain.ToArray(), back = new byte[bytes.Length];
		var asyncWire = new MemoryStream();
		Stream output = Crypt(42424242, asyncWire);
		output.EndWrite(output.BeginWrite(bytes, 0, bytes.Length, null, null));
		// The first message starts the stream, so an async write from a fresh stream must give the
		// same bytes as the start of the sync wire.
		Assert.Equal(wire.ToArray()[..bytes.Length], asyncWire.ToArray());
		Stream input = Crypt(42424242, new MemoryStream(asyncWire.ToArray()));
		// BeginRead/EndRead must return the full length and the original plain bytes.
		Assert.Equal(bytes.Length, input.EndRead(input.BeginRead(back, 0, back.Length, null, null)));
		Assert.Equal(bytes, back);
	}
}
