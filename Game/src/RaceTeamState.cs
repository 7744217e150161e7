using System;
using System.Collections.Generic;
using UnityEngine;

public class RaceTeamState : MonoBehaviour, IComparable
{
	public RaceTeamState()
	{
	}

	private void Start()
	{
	}

	/// <summary>
	/// Ordering for sorting: finished teams first by earlier finish time, then unfinished teams,
	/// connected before disconnected and further along the spline first. Ties never return 0.
	/// </summary>
	public int CompareTo(object obj)
	{
		RaceTeamState raceTeamState = (RaceTeamState)obj;
		bool finishedRace = this.FinishedRace;
		bool finishedRace2 = raceTeamState.FinishedRace;
		int result;
		if (finishedRace && finishedRace2)
			result = (!(this.FinishTime < raceTeamState.FinishTime)) ? 1 : -1;
		else if (finishedRace != finishedRace2)
			result = ((!finishedRace) ? 1 : -1);
		else if (this.Disconnected == raceTeamState.Disconnected)
			result = ((!(this.SplinePosition <= raceTeamState.SplinePosition)) ? -1 : 1);
		else if (this.Disconnected)
			result = 1;
		else
			result = -1;
		return result;
	}

	private void Update()
	{
	}

	public float SplinePosition;

	public List<CarPhysics> TeamCars;

	public bool FinishedRace;

	public bool Disconnected;

	public float FinishTime;

	public int Placement;

	public int TeamID;
}
