/*
 * Runs a local race for two to four cars. LocalStart sets handling values and creates the team
 * states, on-screen controls and cars at shuffled start points. Update waits until every
 * controller has left WaitReady, then launches the StartRace countdown. FixedUpdate advances race
 * time and calls UpdateGameState, which turns each team's car positions into lap progress, marks
 * finishers and re-ranks the teams. Once every team has finished, SetGameFinished fills the result
 * table and shuts the cars down. LocalStart must run before Update, because Update reads the
 * Audience and cars that LocalStart creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaceGame : MonoBehaviour
{
	public float MaxRaceTime;
	/// <summary>
	/// Besides capping teams, this is the stride between start point rows: a car's start point
	/// index is its team's shuffled slot plus its shuffled in-team slot times this value.
	/// </summary>
	const int MaxTeams = 4;
	private List<CarPhysics> cars;
	private float raceTime = 0;
	/// <summary>
	/// Grows only outside a local game; once it reaches 8 seconds, a controller still in WaitReady
	/// no longer holds back the start.
	/// </summary>
	private float waitingForStartTime = 0;
	private float waitingForLastTime = 0;
	
	public TwoPlayerFunSettings.PlayerFunMode PlayerMode = TwoPlayerFunSettings.PlayerFunMode.Two;
	private StartPoint[] startPoints;
	private float firstfinishtime = -1;
	public float Rounds = 1;
	/// <summary>
	/// These are only defaults: LocalStart overwrites MaxSteer, MaxAccel and TireAdhesion from
	/// SpeedValue and GripValue, while MaxSpeed keeps this value.
	/// </summary>
	private float MaxSteer = 2.5f;
	private float MaxAccel = 17.0f;
	private float MaxSpeed = 1000f;
	private float TireAdhesion = 5f;
	public float SpeedValue = 0.1f;
	public float GripValue = 0.1f;
	
	private bool isLocalGame = true;
	
	private bool raceStarted;
	private bool isRaceOver;
	private List<RaceTeamState> raceTeamStates = new List<RaceTeamState>();
	
	public GameObject ControlPrefab = null;
	public GameObject RaceCarPrefab = null;
	
	private AudioSource Audience = null;
	public AudioClip ClipStartShot = null;
	
	public float audienceVolume = 0;
	/// <summary>
	/// Target for audienceVolume, which FixedUpdate eases toward it; it is raised to at least 0.3
	/// on a last round and set to 1 when the race ends.
	/// </summary>
	private float desiredAudienceVolume = 0;
	
	private TrackScript trackScript;
	private TrackSpline trackSpline;
	/// <summary>
	/// Counts the teams that have crossed the finish and serves as the next finishing placement;
	/// the race ends when it equals the team count.
	/// </summary>
	private int finishedCounter = 0;
	
	private RaceGame_OutputSync output;
	private A42GameResultHelper gameResult;

	private void Awake()
	{
		// This runs in Awake, before StartPoint.Start deactivates those objects, because
		// FindObjectsOfType does not return inactive objects.
		startPoints = (StartPoint[])GameObject.FindObjectsOfType(typeof(StartPoint));
		
		// Sorts by the number after the "StartPoint" prefix, so StartPoint2 comes before
		// StartPoint10, which plain string order would reverse; a shorter name or a non-numeric
		// suffix makes Remove or int.Parse throw.
		Array.Sort(startPoints,delegate(StartPoint sp1, StartPoint sp2) {
			string a = sp1.gameObject.name;
			string b = sp2.gameObject.name;
			a =  a.Remove(0, "StartPoint".Length);
			b =  b.Remove(0, "StartPoint".Length);
			return int.Parse(a) - int.Parse(b);
		});
	}
	
	public float GetMaxSteerSpeed()
	{
		return MaxSteer;
	}
	
	public float GetTireAdhesion()
	{
		return TireAdhesion;
	}
	
	public float GetMaxAccel()
	{
		return MaxAccel;
	}
	
	public float GetMaxSpeed()
	{
		return MaxSpeed;
	}
	
	public bool HasGameStarted()
	{
		return raceStarted;
	}
	
	private void DoSpeedGripSetup()
	{
		// With the default SpeedValue and GripValue of 0.1, this gives MaxSteer 3.16, MaxAccel
		// 17.2 and TireAdhesion 1.35 + 0.01*10 = 1.45; grip enters squared, so its effect grows
		// faster at high values.
		MaxSteer = 3f + SpeedValue * 1.6f;
		MaxAccel = 14.0f + 32f * SpeedValue;
		TireAdhesion = 1.35f + (GripValue * GripValue) * 10.0f;
	}
	
	/// <summary>
	/// Countdown coroutine started once from Update. Controllers switch to Play at once, then "3",
	/// "2" and "1" show a second apart, then "GO!" appears with the start shot. Only then does
	/// ControlsOn let the cars drive, and the text is cleared half a second later.
	/// </summary>
	private IEnumerator StartRace()
	{
		foreach (var c in cars)
		{
			if (c.Controller != null) c.Controller.SetMode(VehicleControls.Mode.Play);
		}
		
		float scale = 1.5f;
		
		SetCentralText("3",true,false,true,scale);
		yield return new WaitForSeconds(1);
		SetCentralText("2",true,false,true,scale);
		yield return new WaitForSeconds(1);
		SetCentralText("1",true,false,true,scale);
		yield return new WaitForSeconds(1);
		SetCentralText("GO!",true,false,true,scale);
		
		InstantiateEffect(Vector3.zero, ClipStartShot, 1f, 0f);
		
		foreach (var c in cars)
		{
			c.ControlsOn = true;
		}
		
		yield return new WaitForSeconds(0.5f);
		SetCentralText(string.Empty,false,false,false);
	}
	
	private void SetCentralText(string text, bool show, bool blink, bool showshadow, float sizemul=1.0f)
	{
		if (!IsLocalGame()) return;
		
		Singleton<CentralText>.Instance.ShowShadow (false, showshadow);
		Singleton<CentralText>.Instance.SetText(text,show,blink,sizemul);
	}
	
	public bool IsLocalGame()
	{		
		return isLocalGame;
	}
	
	public void LocalStart()
	{
		DoSpeedGripSetup();
		
		Audience = gameObject.AddComponent<AudioSource>();
		Audience.clip = Singleton<GARTANEX_GameCreator>.Instance.RaceGameClip_Audience;
		Audience.loop = true;
		
		waitingForStartTime = 0;
		
		MaxRaceTime = 1000f;

		trackScript = transform.GetComponentInChildren<TrackScript>();
		trackSpline = transform.GetComponentInChildren<TrackSpline>();

		isRaceOver = false;
		
		isLocalGame = true;
		
		raceTime = 0;
		cars = new List<CarPhysics>();
		int numberOfCars = 0;
		// Two gives 2 cars, Three gives 3, and every other mode, including Teams, gives 4.
		if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Two)
		{
			numberOfCars = 2;
		} else if (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Three)
		{
			numberOfCars = 3;
		} else
		{
			numberOfCars = 4;
		}
		
		int teamId = 0;
		RaceTeamState teamState = null;
		int teamLen = 1;
		
		int playerId = 0;
		
		// In Teams mode cars pair up: i = 0 and 1 form team 0 as players 0 and 1, and i = 2 and 3
		// form team 1. Otherwise each car is its own team with player id 0.
		bool forceTeams = (PlayerMode == TwoPlayerFunSettings.PlayerFunMode.Teams);

		// Shuffles which start slot each team gets; it is indexed by team id below.
		int[] TeamPositions = ASHelper.CreateRandomPermutation(MaxTeams);
		int[] CarsInTeamPositions = null;
		
		gameResult = new A42GameResultHelper(null, null);
		for (int i =0;i< numberOfCars;i++)
		{
			if (forceTeams)
			{
				teamId = i / 2;
				playerId = i % 2;
				teamLen = 2;
			} else
			{
				teamLen = 1;
				playerId = 0;
				teamId = i;
			}

			// A team state is created the first time its id appears. Since ids rise with i, the
			// second car of a team skips this block and reuses teamState and CarsInTeamPositions
			// from the previous pass.
			if (raceTeamStates.Count <= teamId)
			{
				var teamObject = new GameObject("RaceTeamState");
				teamObject.transform.parent = transform;
				// Places the team object beside the track start, offset along the spline normal by
				// 4.5*((teamId/2)+0.5) with alternating sign: team 0 at -2.25, team 1 at +2.25,
				// team 2 at -6.75 and team 3 at +6.75. UpdateGameState repeats this offset using
				// the list index.
				teamObject.transform.position = GetSpline().GetSplinePosition(0) + (GetSpline().GetSplineNormal(0)*4.5f*((teamId/2)+0.5f)*((teamId % 2 == 1)?1:-1));
				teamState = teamObject.AddComponent<RaceTeamState>();
				teamState.TeamCars = new List<CarPhysics>();
				teamState.TeamID = teamId;
				raceTeamStates.Add(teamState);
					
				CarsInTeamPositions = ASHelper.CreateRandomPermutation(teamLen);
				
				if (forceTeams)
				{
					var positionMarker = GameObject.Instantiate(Singleton<GARTANEX_GameCreator>.Instance.RaceGamePrefab_PositionMarker).GetComponent<RaceGameTeamPositionMarker>();
					positionMarker.TeamColor = GetPlayerColor(teamId);
					positionMarker.transform.parent = teamObject.transform;
					positionMarker.transform.localPosition = Vector3.zero;
				}
			}
			var go = GameObject.Instantiate(ControlPrefab);
			var vc = go.GetComponent<VehicleControls>();
			
			vc.InputColor = GetPlayerColor(teamId);

			if (teamLen > 1)
			{
				vc.SecondaryColor = TwoPlayerFunSettings.GetTeamPlayerColor(playerId,teamLen);
			}
			
			var cb = vc.GetComponent<ColliderButton>();
			// With two cars the controls sit left and right, rotated by -π/2 + i·π radians, which
			// is -90 and +90 degrees. With more cars i/2 picks the side and i%2 the row, giving
			// car 0 left top, 1 left bottom, 2 right top and 3 right bottom; bottom ones are
			// turned 180 degrees.
			if (numberOfCars == 2)
			{
				cb.HorizontalAlign = (i==0)?ColliderButton.HorizontalAlignType.Left:ColliderButton.HorizontalAlignType.Right;
				cb.VerticalAlign = ColliderButton.VerticalAlignType.Center;
				cb.transform.rotation = Quaternion.EulerRotation(0,0,-Mathf.PI/2.0f + i*Mathf.PI);
			} else
			{
				cb.HorizontalAlign = (i / 2 == 0)?ColliderButton.HorizontalAlignType.Left:ColliderButton.HorizontalAlignType.Right;
				cb.VerticalAlign = ((i % 2) == 0)?ColliderButton.VerticalAlignType.Top:ColliderButton.VerticalAlignType.Bottom;
				
				if (i % 2 == 1)
					cb.transform.rotation = Quaternion.EulerRotation(0,0,Mathf.PI);
			}
			
			var carObject = GameObject.Instantiate(RaceCarPrefab);
			var carPhysics = carObject.GetComponent<CarPhysics>();
			
			carPhysics.transform.parent = gameObject.transform;
			carPhysics.Game = this;
			
			carPhysics.Team = teamState;
			teamState.TeamCars.Add(carPhysics);
			
			carPhysics.MainColor = vc.InputColor;

			if (teamLen > 1)
			{
				carPhysics.TeamColor = TwoPlayerFunSettings.GetTeamPlayerColor(playerId,teamLen);
			}

			// For example, TeamPositions[teamId] = 2 and CarsInTeamPositions[playerId] = 1 give
			// start point 2 + 1*4 = 6, so startPoints needs enough entries for the second row.
			int startpointID = TeamPositions[teamId] + CarsInTeamPositions[playerId]*MaxTeams;
			
			var sp = startPoints[startpointID];
			carObject.transform.position = sp.transform.position;
			carObject.transform.rotation =  sp.transform.rotation * Quaternion.EulerAngles(0,0,Mathf.PI/2.0f);
			carPhysics.PlayerID = i;
			
			carPhysics.Controller = RaceGame_InputSync.Create(NetworkViewID.unassigned,true,vc,this);
			cars.Add(carPhysics);
			vc.UpdateColors();
			vc.SetMode(VehicleControls.Mode.WaitReady);

			gameResult.AddOrSetTeam(teamId,vc.InputColor,0f);
			gameResult.AddOrSetClient(TwoPlayerFunSettings.GetTeamName(teamId),string.Empty+teamId,teamId);
		}
		
		SetCentralText("Touch Start!",true,true, true);
		if (numberOfCars == 2)
		{
			Singleton<CentralText>.Instance.ScaleTransform.rotation = Quaternion.EulerAngles(0, 0, Mathf.PI/2.0f);
		}
	}
	
	public TrackScript GetTrack()
	{
		return trackScript;
	}
	
	public TrackSpline GetSpline()
	{
		return trackSpline;
	}
	
	public static Color GetPlayerColor(int id)
	{
		return TwoPlayerFunSettings.GetPlayerColor(id);
	}
	
	public float GetRaceTime()
	{
		return raceTime;
	}
	
	private string RaceTimeToString(float time)
	{
		// Adds the seconds to DateTime's minimum and formats the result: 42.3 s gives "42.30" and
		// 75.5 s gives "1:15.50". Whole hours are not part of either format.
		System.DateTime dt = new System.DateTime(1,1,1, 0,0,0);
		dt = dt.AddSeconds(time);
		if (dt.Minute == 0) return dt.ToString("s.ff");
		return dt.ToString("m:ss.ff");
	}
	
	private string GetCurrentRankString(RaceTeamState c)
	{
		// Placement is zero-based; fifth place or beyond yields an empty string.
		switch (c.Placement+1)
		{
		case 1: return "1st";
		case 2: return "2nd";
		case 3: return "3rd";
		case 4: return "4th";
		default: return string.Empty;
		}
	}
	
	private string GetRoundText(CarPhysics c)
	{
		// The integer part of the team's SplinePosition counts finished laps. With Rounds = 3,
		// position 0.2 gives 3 and "3 Rounds to go", 1.4 gives 2 and "2 more Rounds", and 2.5
		// gives 1 and "Last Round!".
		int passedRounds = Mathf.FloorToInt(c.Team.SplinePosition);
		int roundcount = Mathf.RoundToInt(Rounds - passedRounds);
		
		if (roundcount > Rounds) roundcount = Mathf.RoundToInt(Rounds);
		
		string str = string.Empty;
		
		if (c.Team.FinishedRace)
		{
			str = GetFinishString(c.Team,false);
		} else if (roundcount == 1)
		{
			desiredAudienceVolume = Mathf.Max(0.3f, desiredAudienceVolume);
			str = "Last Round!";
		} else if (roundcount == Rounds)
		{
			str = string.Empty+roundcount + " Rounds to go";
		} else
		{
			str = string.Empty+roundcount + " more Rounds" ;
		}
		
		return str;
	}
	
	private void UpdateGameState()
	{
		bool isAnyoneLeft = true;
		int racingTeams = 0;
		for (int i = 0; i < raceTeamStates.Count; i++)
		{
			var c = raceTeamStates[i];
			if (c.FinishedRace == true)
			{
				continue;
			}
			c.Disconnected = false;
			
			// Progress is averaged in track length rather than spline parameter, then converted
			// back, so a team's position is the distance midpoint of its cars.
			float l = 0;
			foreach (var car in c.TeamCars)
			{
				float sp = car.GetSplinePosition();
				l += GetSpline().GetLengthFromParameter(sp);
			}
			l /= c.TeamCars.Count;
			
			// Clamping keeps a team whose average lies behind the start at progress 0.
			if (l < 0) l = 0;

			c.SplinePosition = GetSpline().GetParameterFromLength(l);
			c.transform.position = GetSpline().GetSplinePosition(c.SplinePosition) + (GetSpline().GetSplineNormal(c.SplinePosition)*4.5f*((i/2)+0.5f)*((i % 2 == 1)?1:-1));

			// With Rounds = 1, a team finishes as soon as its averaged position passes 1.0.
			if ((c.SplinePosition) > Rounds)
			{
				c.FinishedRace = true;
				c.FinishTime = raceTime;
				c.Placement = finishedCounter++;
				
				foreach (var car in c.TeamCars)
				{
					float sp = car.GetSplinePosition();
					l += GetSpline().GetLengthFromParameter(sp);

					bool teamOutro = car.Team.TeamCars.Count > 1;
					car.Controller.SetMode(VehicleControls.Mode.Finished);						
					car.DeactivateCar(teamOutro);
				}	
				
				// The score is 10000 minus finish time, so an earlier finish scores higher.
				gameResult.SetFinalTeamResult(c.TeamID,RaceTimeToString(c.FinishTime), (10000f-c.FinishTime));
			}
			if (!c.FinishedRace && !c.Disconnected)
			{
				racingTeams++;
			}
		}
		// racingTeams counts the teams still racing.
		if (racingTeams <= 1)
		{
			waitingForLastTime += Time.deltaTime;
		}

		RaceTeamState[] sorted = raceTeamStates.ToArray();
		// Sorting a copy leaves raceTeamStates in creation order, which the index-based marker
		// offsets and team ids in SetGameFinished rely on. The order comes from RaceTeamState's
		// own comparison, and each resulting index replaces the finish-order Placement set above.
		Array.Sort(sorted);

		for (int index = 0; index < sorted.Length; index++)
		{
			var c = sorted[index];
			c.Placement = index;
		}

		if (IsLocalGame())
		{
			if (finishedCounter == raceTeamStates.Count)
			{
				
				SetGameFinished();
			}
		}
		
	}
	
	void FixedUpdate()
	{
		// Eases toward the target by 2% per physics step: from 0 toward 1 it goes 0.02, then
		// 0.0396. This runs even before the start and after the end.
		audienceVolume = audienceVolume * 0.98f + desiredAudienceVolume * 0.02f;

		if (!raceStarted) return;
		
		if (isRaceOver)
		{			
			return;
		}
		
		raceTime += Time.fixedDeltaTime;
		UpdateGameState();
	}
	
	/// <summary>
	/// Reports every team not yet in the result table, finishers by time and the rest by share of
	/// the distance. For example, SplinePosition 0.75 with Rounds 1 shows "75%" with score 0.75,
	/// far below a finisher's 10000 minus time. The loop index doubles as team id, which holds
	/// because teams were added in id order.
	/// </summary>
	public void SetGameFinished()
	{
		isRaceOver = true;
		desiredAudienceVolume = 1f;
		
		for (int i = 0; i < raceTeamStates.Count; i++)
		{
			if (gameResult.HasTeamFinished(i)) continue;
			
			RaceTeamState c = raceTeamStates[i];

			if (c.FinishedRace)
				gameResult.SetFinalTeamResult(i,RaceTimeToString(c.FinishTime), (10000f-c.FinishTime));
			else
				gameResult.SetFinalTeamResult(i,""+Mathf.RoundToInt((c.SplinePosition*100)/Rounds)+"%", (c.SplinePosition/Rounds));
		}
		
		gameResult.SetupGameResultsWindows();
		
		foreach (var c in cars)
		{
			c.Controller.SetMode(VehicleControls.Mode.None);
			bool teamMode = c.Team.TeamCars.Count > 1;
			c.DeactivateCar(teamMode);
		}
	}
	
	private static int CompareCars(CarPhysics c1, CarPhysics c2)
	{
		return -1;
	}
	
	public void SpawnCar(CarPhysics cp)
	{
	}

	string GetFinishString(RaceTeamState ts, bool name)
	{
		string s = string.Empty;
		
		if (name)
			s = (ts.Placement+1) + ". " + TwoPlayerFunSettings.GetPlayerName(ts.TeamID) + "  ";
		else
			s = GetCurrentRankString(ts) +"  ";
		if (ts.FinishedRace)
			s += RaceTimeToString(ts.FinishTime);
		else
		{
			s += Mathf.RoundToInt(ts.SplinePosition * 100 / Rounds) + " %";
			if (ts.Disconnected)
				s += " Disconnected!";
		}
		return s;
	}
	
	/// <summary>
	/// Looks up the effect's id through the game creator and spawns it with age 1, only when this
	/// instance is not a network server.
	/// </summary>
	public void InstantiateEffect(Vector3 pos, UnityEngine.Object effect, float scalevolume, float ttl)
	{
		float age = 1f;
		
		if (Network.isServer)
		{
		} else
		{			
			Singleton<GARTANEX_GameCreator>.Instance.CreateEffect(Singleton<GARTANEX_GameCreator>.Instance.GetEffectID(effect), pos, scalevolume, age, ttl);
		}
	}
	
	
	void OnDestroy()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (IsLocalGame())
		{
			// The crowd loop starts once the smoothed volume passes 0.05; its volume is
			// audienceVolume clamped to 0..1 times the global volume setting.
			if (audienceVolume > 0.05f && Audience.isPlaying == false)
			{
				Audience.Play();
			}
			
			Audience.volume = Mathf.Clamp01(audienceVolume) * TwoPlayerFunSettings.GetVolumeMultiplier();
		}

		if (isRaceOver)
		{			
			if (IsLocalGame())
			{
				if (Singleton<GameResults>.Instance.ContinueButton.GetClicked())
				{
					// Back to game setup
					Application.LoadLevel("OnlineGameSetup");
				}
				else if (Singleton<GameResults>.Instance.RestartButton.GetClicked())
				{
					// Restart game
					Application.LoadLevel(Application.loadedLevelName);
				}
			}
		}
		else
		{
			if (!raceStarted)
			{
				bool startBlocked = false;
				
				if (!IsLocalGame())
					waitingForStartTime += Time.deltaTime;
				
				// startBlocked is true while something blocks the start. The race starts once every
				// car has a controller and none is still in WaitReady. In a local game
				// waitingForStartTime stays 0, so there is no timeout.
				foreach (var p in cars)
				{
					if(p.Controller == null)
					{
						startBlocked = true;
						break;
					}
					
					if((p.Controller.GetMode() == VehicleControls.Mode.WaitReady) && waitingForStartTime<8.0f)
					{
						startBlocked = true;
						break;
					}
				}
			
				if (!startBlocked)
				{
					// This is set before the coroutine starts, so the countdown is launched only
					// once.
					raceStarted = true;
					StartCoroutine(StartRace());
				}
			}
			
			foreach (var p in cars)
			{
				if (p.Controller != null)
				{
					// Each frame, every car with a controller shows either the red wrong-way
					// warning, which takes precedence, or its lap text.
					if (p.IsDrivingWrongDirection())
					{
						p.Controller.SetInfoText("Wrong Way!", true, true, Color.red, 1.5f);
					} else
					{
						p.Controller.SetInfoText(GetRoundText(p), true, false, Color.white, 1.0f);
					}
				}
			}
		}
	}
}
