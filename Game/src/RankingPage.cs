/*
 * Shows one page of the online ranking. Entries found among the children are sorted top to bottom.
 * A button press requests a new offset from the main server connection, and Update fills the rows
 * from the last ranking response or reports a connection error after a timeout. The topmost entry
 * is never cleared or filled, so rows start at the second one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RankingPage : MonoBehaviour 
{
	public UILabel Title;
	public UILabel RankingServerInfo;

	int currentOffset = 0;

	private RankingEntry[] entries;

	bool waitingForResponse = false;

	float waitingTime;
	float lastRequestTime = 0;

	int lastRequestOffset = -1;


	void Awake()
	{
		if(entries == null)
			entries = GetComponentsInChildren<RankingEntry>();
		// Sorts by descending world y, so index 0 is the highest entry on screen.
		Array.Sort(entries, (e1,e2) => e2.transform.position.y.CompareTo(e1.transform.position.y));
		Clear();
	}

	public void OnEnable()
	{
		waitingForResponse = true;
		waitingTime = 0;
		lastRequestOffset = -1;
		// Starts at -5, which differs from the First, Center and Last targets, so those presses
		// pass the unchanged-offset check; the waiting flag lets a missing first response time
		// out.
		currentOffset = -5;
		lastRequestTime = Time.realtimeSinceStartup;
	}
	public void OnDisable()
	{
	}

	public void SetTitleText(string title)
	{
		Title.text = title;
	}
	public void Clear()
	{	
		if(entries == null)
			entries = GetComponentsInChildren<RankingEntry>();
		for(int i = 1; i < entries.Length; i++)
		{
			RankingEntry e = entries[i];
			e.Position.text = string.Empty;
			e.TeamName.text = string.Empty;
			e.Point.text    = string.Empty;
			e.Games.text    = string.Empty;
			e.WinPercent.text = string.Empty;
			e.HighLightBox.GetComponent<UISprite>().color = Color.black;
		}
	}
	public void OnRankingButton(GameObject go)
	{
		const double RankingButtonCoolDown = 0.2;
		// Presses within 0.2 s of the last request are ignored.
		if(Time.realtimeSinceStartup - lastRequestTime < RankingButtonCoolDown)
			return;

		ClientMainServerConnection csci = ClientMainServerConnection.Instance;
		if(csci == null)
			return;

		string zonename = OnlineSetupControl.Instance.GetZoneName();
		TwoPlayerFunGlobal.GameType type = OnlineSetupControl.Instance.GetGameType();
		print ("Pressed " + go.name);

		int offset = currentOffset;
		// Pages move by the number of fillable rows; e.g. 11 entries give a step of 10, so Down
		// from offset 20 requests 30.
		int step = entries.Length - 1;
		if(go.name == "Up")
		{
			offset -= step;
		}
		if(go.name == "Down")
		{
			offset += step;
		}
		if(go.name == "Last")
		{
			// Last, Center and First send the fixed offsets -2, -1 and 0 instead of a relative
			// page.
			offset = -2;
		}
		if(go.name == "First")
		{
			offset = 0;
		}
		if(go.name == "Center")
		{
			offset = -1;
		}
		// Skips a request that matches the last one sent or the offset already shown.
		if(lastRequestOffset == offset)
			return;

		if(currentOffset == offset)
			return;

		OnlineSetupControl.Instance.PlayButtonSound();
		Clear ();
		lastRequestTime = Time.realtimeSinceStartup;
		lastRequestOffset = offset;

		csci.RequestRanking(zonename, type,offset);

		waitingForResponse = true;
		waitingTime = 0;
	}

	void Update()
	{
		ClientMainServerConnection csci = ClientMainServerConnection.Instance;
		// Whatever response the connection holds is drawn each frame; a missing connection counts
		// as no response.
		Dictionary<string, object> response = (csci != null ? csci.GetLastRankingResponse() : null);
		if(response != null)
		{
			{
           	 	GARTANEX_Global.TryShowInterstitial();
				waitingForResponse = false;
				int participants = int.Parse((string)response["Participants"]);
				// The server's offset replaces the requested one, so relative paging continues
				// from what was actually returned.
				currentOffset = int.Parse((string)response["CurrentOffset"]);
				int myindex    = int.Parse((string)response["MyIndex"]);
				if(response.ContainsKey("RankingInfoText"))
				{
					RankingServerInfo.text = (string)response["RankingInfoText"];
				}
				List<object> ranks = (List<object>)response["Ranks"];
				List<object> names = (List<object>)response["Names"];
				List<object> points= (List<object>)response["Points"];
				List<object> gamespl = (List<object>)response["GamesPlayed"];
				List<object> gameswn = (List<object>)response["GamesPlayed"];
				
				for(int i = 1; i < entries.Length; i++)
				{
					int index = i-1;
					RankingEntry e = entries[i];
					if(ranks.Count > index)
					{
						string rank = (string)ranks[index];
						string name = (string)names[index];
						int pts     = int.Parse((string)points[index]);
						int gspl     = int.Parse((string)gamespl[index]);
						int gswn    = int.Parse((string)gameswn[index]);
						e.Position.text = rank + " of " + participants;
						e.TeamName.text = name;
						// Points are shown in thousands, e.g. 5000 becomes "5p". The percentage is
						// 0.1 × points ÷ games, so 5000 points over 10 games gives 50%.
						e.Point.text    = "" + (pts*0.001f).ToString("0.##")+"p";
						e.Games.text    = "" + gspl;
						e.WinPercent.text = "" + Mathf.Round(0.1f * pts / gspl)+"%";
					}
					else
					{
						e.Position.text = string.Empty;
						e.TeamName.text = string.Empty;
						e.Point.text    = string.Empty;
						e.Games.text    = string.Empty;
						e.WinPercent.text =  string.Empty;
					}

					// Odd rows get a lighter tint (white at 0.4 plus a little cyan) than even rows
					// (white at 0.3), and the player's own row is yellow; all rows use alpha 0.8.
					Color color = Color.white*(0.3f+(0.1f*(i%2))) +Color.cyan*(0.05f*(i%2));
					if(currentOffset+index == myindex)
					{
						color = Color.yellow;
					}

					color.a = 0.8f;

					e.HighLightBox.GetComponent<UISprite>().color = color;
				}

			}
		}
		else if(waitingForResponse)
		{
			waitingTime += Time.deltaTime;
			const float maxWaitingConnection = 4.0f;
			const float maxWaitingRanking = 10.0f;
			// Without a live connection the error shows after 4 s; a connected client gets 10 s
			// for the ranking to arrive.
			if(csci == null || !csci.IsClientConnected())
			{
				if(waitingTime > maxWaitingConnection)
				{
					OnlineSetupControl.Instance.ShowCouldNotConnectError();
				}
			}
			else if(waitingTime > maxWaitingRanking)
			{
				
				OnlineSetupControl.Instance.ShowCouldNotConnectError();
			}
		}
	}
}
