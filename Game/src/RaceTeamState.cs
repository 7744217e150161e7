/*
 * Holds one team's race progress and orders teams for ranking, so that sorting a collection of
 * them puts the leading team first.
 */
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

	public int CompareTo(object obj)
	{
		RaceTeamState other = (RaceTeamState)obj;
		bool finished = this.FinishedRace;
		bool otherFinished = other.FinishedRace;
		int result;
		// Finished teams come first, with the earlier FinishTime ahead; otherwise connected teams
		// precede disconnected ones, and among equals the larger SplinePosition leads, e.g. 5
		// against 3 gives -1.
		if (finished && otherFinished)
			result = (!(this.FinishTime < other.FinishTime)) ? 1 : -1;
		else if (finished != otherFinished)
			result = ((!finished) ? 1 : -1);
		else if (this.Disconnected == other.Disconnected)
			result = ((!(this.SplinePosition <= other.SplinePosition)) ? -1 : 1);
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
