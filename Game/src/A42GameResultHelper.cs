/*
 * Collects per-team and per-client game results, ranks them, and shows the ranked rows. The rows
 * go to the local results board, or, when an output sync object is given, to the other peers
 * through RPCs. Teams must be registered with AddOrSetTeam before clients join them, because the
 * client methods index the team dictionary directly. During play, SetEarlyDisconnect and
 * SetFinalTeamResult record state. SetupGameResultsWindows then sorts everything, derives
 * placements and ranking points, writes one row per client in rank order and starts the final
 * board animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class A42GameResultHelper
{
	
	
	/// <summary>
	/// Per-team state. The clients set holds the members' UUIDs and is kept in step with
	/// TeamClient.Teamid by AddOrSetClient.
	/// </summary>
	public class TeamResult
	{
		public int Teamid;
		public bool EarlyDisconnect;
		public Color Color;
		public float RankingPoints;
		public string gameresultstring;
		public float valuetosort;
		public int Placement;
		public bool Finished;
		
		public HashSet<string> clients = new HashSet<string>();
	}
	
	/// <summary>
	/// Per-client row. UpdateRankingPointsAndPlacements copies Placement and RankingPoints from the
	/// client's team, except for clients who left early.
	/// </summary>
	public class TeamClient
	{
		public string Name;
		public string UUID;
		public int Placement;
		public int Teamid;
		public float RankingPoints;
		public bool EarlyDisconnect;
		public bool SendResult;
	}
	
	private Dictionary<int, TeamResult> teams = new Dictionary<int, TeamResult>();
	private Dictionary<string, TeamClient> clients = new Dictionary<string, TeamClient>();
	
	/// <summary>
	/// Filled only by UpdateRankingPointsAndPlacements, so both are null until
	/// SetupGameResultsWindows runs.
	/// </summary>
	private TeamClient[] sortedClients;
	private TeamResult[] sortedTeamResults;
	
	private string roomUUID;
	
	private A42Game_OuputSync outputSync;
	
	public A42GameResultHelper(string roomuuid, A42Game_OuputSync output)
	{	
		roomUUID = roomuuid;
		outputSync = output;
	}
	
	/// <summary>
	/// Orders clients by their team's valuetosort, highest first. A client who left early sorts
	/// after every client who did not, whatever the team values. Example: with team values 8 and 5,
	/// tc1 on the 5 team gives dif 3, so the method returns 1 and tc1 goes after tc2.
	/// </summary>
	public int CompareClients(TeamClient tc1, TeamClient tc2)
	{
		float dif = teams[tc2.Teamid].valuetosort - teams[tc1.Teamid].valuetosort;
		
		// at least one is disconnected
		if(tc1.EarlyDisconnect || tc2.EarlyDisconnect)
		{
			if(tc1.EarlyDisconnect && tc2.EarlyDisconnect)
				return 0;
			
			if(tc1.EarlyDisconnect)
				return 1;
			else
				return -1;
						
		}
	
		// no disconnect
		{
			if(dif > 0.0f )
   	        	return 1;
    	    if(dif < 0.0f )
     	        return -1;
		}
       	
		return 0;
	}
	
	/// <summary>
	/// Same ordering for whole teams: higher valuetosort first and early-disconnected teams last. A
	/// negative result means tr1 ranks ahead of tr2, which the placement and point loops below rely
	/// on.
	/// </summary>
	public int CompareResults(TeamResult tr1, TeamResult tr2)
	{
		if(tr1.EarlyDisconnect && tr2.EarlyDisconnect)
			return 0;
		
		float dif = tr2.valuetosort - tr1.valuetosort;
		
		if(!tr1.EarlyDisconnect && !tr2.EarlyDisconnect)
		{
			// no disconnect
			// note: positive comparison means team2 ahead of team1, so switch 1 and 2 in the code
			if(dif > 0.0f )
   	        	return 1;
    	    if(dif < 0.0f )
     	        return -1;
			
			return 0;
		}	
		
		// only one is disconnected
		if(tr1.EarlyDisconnect)
			return 1;
		
		return -1;
	}
	
	private void UpdateRankingPointsAndPlacements()
	{
		
			
		// copy and sort 
		sortedClients = new TeamClient[clients.Count];
    	clients.Values.CopyTo(sortedClients,0);
		
		sortedTeamResults = new TeamResult[teams.Count];
    	teams.Values.CopyTo(sortedTeamResults,0);
		
		
		
		Array.Sort(sortedClients,CompareClients);
		Array.Sort(sortedTeamResults,CompareResults);
		
	
		
		// Tied teams share a place and the next distinct value skips past them. Values 10, 10, 5
		// give places 1, 1, 3, because curplace only moves to i+1 when the previous team strictly
		// ranks ahead.
		int curplace = 1;
		for(int i=0;i<sortedTeamResults.Length;i++)
		{
			if(i>0)
			{
					int comparison = CompareResults(sortedTeamResults[i-1], sortedTeamResults[i]);
					if(comparison < 0)
					{
						curplace = i+1;		
					}
			}
			
			sortedTeamResults[i].Placement = curplace;
			
			if(sortedTeamResults[i].EarlyDisconnect)
			{
				sortedTeamResults[i].RankingPoints = -1;
			}else{
			
				// Each other team adds 1 when this team ranks ahead of it and 0.5 on a tie, and
				// the sum is divided by the number of other teams. With values 10, 10, 5 the first
				// team gets (0.5 + 1) / 2 = 0.75 and the last gets 0. Teams that left early still
				// count as beaten opponents.
				float newrankingpoints = 0.0f;
				for(int j=0; j<sortedTeamResults.Length; j++)
				{
					if(j == i)	continue;
					
					int comparison = CompareResults(sortedTeamResults[i], sortedTeamResults[j]);
					
					if(comparison == 0)
					{
						newrankingpoints += 0.5f;
					}else if(comparison < 0)
					{			
						newrankingpoints += 1.0f;
					}
				}
				
				sortedTeamResults[i].RankingPoints = newrankingpoints/(teams.Count - 1);
			}		
		}
		
		for(int i=0;i<sortedClients.Length;i++)
		{
			TeamResult tr = teams[sortedClients[i].Teamid];
			
			// A client who left early is placed last, at the team count, and gets -1 points even
			// if teammates stayed.
			if(sortedClients[i].EarlyDisconnect)
			{
				sortedClients[i].Placement = teams.Count;
				sortedClients[i].RankingPoints = -1;
			}else
			{
				sortedClients[i].Placement = tr.Placement;
				sortedClients[i].RankingPoints = tr.RankingPoints;
			}
		}
	}
	
	
	/// <summary>
	/// The team id must already be registered. An existing client moving to another team is removed
	/// from the old team's set. The client's own disconnect flag is cleared and the team flag is
	/// recomputed from all members.
	/// </summary>
	public void AddOrSetClient(string clientname, string uuid, int teamid)
	{
		TeamClient tc;
		
		if(clients.ContainsKey(uuid))
		{
			tc = clients[uuid];
			if(tc.Teamid != teamid)
			{
				teams[tc.Teamid].clients.Remove(uuid);
				teams[teamid].clients.Add(uuid);
				tc.Teamid = teamid;
			}
		}else
		{		
			tc = new TeamClient();
			tc.UUID = uuid;
			clients.Add(uuid,tc);
			teams[teamid].clients.Add(uuid);
		}
		
		tc.Name = clientname;
		tc.Teamid = teamid;
		tc.EarlyDisconnect = false;
		tc.Placement = 0;
		
		// update early disconnect for team
		
		// check if all clients are early disconnected
		bool isEarlyDisconnected = true;
		foreach(string cuuid in teams[teamid].clients)
		{
			if(!clients[cuuid].EarlyDisconnect)
			{
				isEarlyDisconnected = false;
				break;
			}
		}
		
		// set for team
		teams[teamid].EarlyDisconnect = isEarlyDisconnected;
	}
	
	/// <summary>
	/// Throws for an unknown uuid. The call is ignored once the client's team has finished, so a
	/// recorded result is not turned into a disconnect. The team counts as disconnected only when
	/// every member is.
	/// </summary>
	public void SetEarlyDisconnect(string uuid)
	{

		TeamClient tc = clients[uuid];
		
		if(teams[tc.Teamid].Finished)
			return;
		
		tc.EarlyDisconnect = true;
		
		// update early disconnect for team
		
		// check if all clients are early disconnected
		bool isEarlyDisconnected = true;
		foreach(string cuuid in teams[tc.Teamid].clients)
		{
			if(!clients[cuuid].EarlyDisconnect)
			{
				isEarlyDisconnected = false;
				break;
			}
		}
		
		// set for team
		teams[tc.Teamid].EarlyDisconnect = isEarlyDisconnected;
	}
	
	public bool IsTeamEarlyDisconnected(int teamid)
	{
		return teams[teamid].EarlyDisconnect;
	}
	
	
	/// <summary>
	/// Keeps the team's client set, placement and points, but resets its result text, sort value
	/// and its disconnect and finish flags.
	/// </summary>
	public void AddOrSetTeam(int teamid, Color teamcolor, float initialvalue = 0f)	
	{		
		
		TeamResult tr;
		
		if(teams.ContainsKey(teamid))
		{
			tr = teams[teamid];
			
		}else
		{
			tr = new TeamResult();
			teams.Add(teamid,tr);			
		}
	
		tr.Teamid = teamid;
		tr.Color = teamcolor;
		tr.gameresultstring = null;
		tr.valuetosort = initialvalue;
		tr.EarlyDisconnect = false;
		tr.Finished = false;
	}
	
	public bool HasTeamFinished(int teamid)
	{
		return teams[teamid].Finished;
	}
	
	/// <summary>
	/// Creates the team if needed, in which case its color stays at the default. Marking the team
	/// Finished makes later SetEarlyDisconnect calls for its members no-ops. The team's disconnect
	/// flag is left unchanged.
	/// </summary>
	public void SetFinalTeamResult(int teamid, string gameresult, float finalvaluetosort)							
	{
		TeamResult tr;
		
		if(teams.ContainsKey(teamid))
		{
			tr = teams[teamid];
			
		}else
		{
			tr = new TeamResult();
			teams.Add(teamid,tr);			
		}
					
		// set the values
		tr.Teamid = teamid;
		tr.gameresultstring = gameresult;
		tr.valuetosort = finalvaluetosort;
		tr.Finished = true;
		
	}
	
	public void SendFinishedClientResults()
	{
		
	}
	
	/// <summary>
	/// Sorts first, so board row i shows the i-th client in rank order; call it once all results
	/// are recorded.
	/// </summary>
	public void SetupGameResultsWindows()
	{
		// sort and update ranking points and placements of all clients
		UpdateRankingPointsAndPlacements();
		
		// set the game result windows
		for(int i=0;i<sortedClients.Length;i++)
		{
			TeamClient tc = sortedClients[i];
			TeamResult tr = teams[tc.Teamid];
			
			string disconnected = string.Empty;
			string rankingPointsStr = string.Empty;
			
			// The points text and the left-game marker are filled only for networked output; the
			// local board gets empty strings there. Points show up to two decimals, so 0.75
			// becomes "0.75p" and 1 becomes "1p".
			if(outputSync != null)
			{
				rankingPointsStr += string.Empty + tc.RankingPoints.ToString("0.##") + "p";
				
				if(tc.EarlyDisconnect)
				{
					disconnected = "(left game)";					
				}
			}
			
			SetGameResultsPlace(
				i,
				string.Empty + tc.Placement+".",
				tc.Name,
				tr.gameresultstring,
				rankingPointsStr,
				disconnected,
				tr.Color);												
		}
		
		
		
		
		
		// Started only after every row has been written, so the board animates with its final
		// contents.
		MoveResultsToFinalPosition();
		
		
	}
	
	
	/// <summary>
	/// RPCMode.Others sends the row to every other peer but not to this instance. The color travels
	/// as a Vector3 of r, g and b, so alpha is not sent.
	/// </summary>
	private void SetGameResultsPlace(int posid, string place, string name, string resulttext, string rankingtext, string disconnected, Color c)
	{
		
		// The local results board is filled only when there is no output sync; else the clients' boards are.
		if (outputSync == null)
		{
			Singleton<GameResults>.Instance.SetPlace(posid, place,  name,  resulttext,  rankingtext,  disconnected, c);
		}
		else
			outputSync.GetComponent<NetworkView>().RPC("RPC_SetScorePlaceText", RPCMode.Others, posid, place, name, resulttext, rankingtext, disconnected, new Vector3(c.r, c.g, c.b));
		
	}
	
	
	private void MoveResultsToFinalPosition()
	{	
	
		
		if (outputSync == null)
		{		
			Singleton<GameResults>.Instance.StartMoveToFinalPosition();
		}
		else
			outputSync.GetComponent<NetworkView>().RPC("Client_StartMoveResultsToFinalPosition", RPCMode.Others);
		
		
	}
	
	
	
}
