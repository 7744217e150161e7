/*
 * Runs the client side of an online match: it connects to the game server at startup, logs in as a
 * player or as a watcher of a room, and goes back to the online setup scene when the link drops or
 * no connection arrives within 15 seconds. Before each stage it sets the message the setup scene
 * will show, so a later fall-back explains what failed. Every frame it counts time spent without a
 * connection, and every quarter second it refreshes the ping and waiting texts. It also keeps an
 * estimate of network travel time, from which GetCurrentPlaybackTime works out how far behind
 * server time to play back.
 */
using UnityEngine;

public class GARTANEX_Client : Singleton<GARTANEX_Client> {
	
	/// <summary>
	/// Static, so values assigned before this object exists are the ones Start connects with.
	/// </summary>
	public static string ServerIP = "127.0.0.1";
	public static int ServerPort = 25000;
    public static string Password = string.Empty;

    public const bool NoInputTestMode = false;

    private const bool DoUpdateEstimatedTravelTime = true;

    /// <summary>
    /// Seconds without a connection before Update gives up; also the start of the countdown shown
    /// while waiting.
    /// </summary>
    private const float MaxConnectionWaitTime = 15;

    public const string OnlineSetupLevelName = "OnlineGameSetup";

    public const string ClientGameScene = "ClientGameScene";
    public const string LocalGameScene = "LocalGameScene";

    public AudioClip Sound_StartingOnlineGame;

    public bool Client_ReliableInput = false;
	public bool Client_ReliableOutput = false;

    public bool AutomatedTestClient = false;

    public bool DurationTestClient = false;

	public int Client_DesiredTeamCount = 1;
	public int CLient_LocalPlayerCount = 1;
	
	/// <summary>
	/// Seconds spent without a connection; reset to zero while connected, and every frame for a
	/// watcher whose code checks out.
	/// </summary>
	float disconnecttime;

	bool isConnected;

    bool isAllowedToExit;

    bool clientTriedToConnect;

    // Use this for initialization
    void Start()
    {
        // This message is what the setup scene shows if the connection never succeeds;
        // OnConnectedToServer and SetGameCreated replace it as each stage passes.
        OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.ShowOnlineErrorMessage;
        OnlineSetupControl.OnlineErrorMessage = "Could not connect to Server";
        ServerInfoText.Instance.CenterTextBox.SetActive(true);
        ServerInfoText.Instance.CenterText.text = "Waiting for connection";
        ServerInfoText.Instance.TopText.text = string.Empty;
        wasWaitingForOtherPlayers = true;
        wasWaitingForConnection = true;

        // Keeps the screen awake and the app running when it loses focus, so the connection and
        // timers keep going.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        
        // A watcher connects only once its code checks out; otherwise nothing connects, and the
        // timeout in Update later returns to the setup scene.
        if(!GARTANEX_WatchingClient.IsThereInstance()) {
            Network.Connect(ServerIP, ServerPort, Password);
        }
        else {
            if (GARTANEX_WatchingClient.Instance.IsCodeOK())
            {
                Network.Connect(ServerIP, ServerPort, Password);
            }
        }
    }

    public void AllowToExit()
    {
        // From here on, a return to the setup scene shows the ranking instead of an error.
        OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.ShowRanking;
        isAllowedToExit = true;
    }

    void OnConnectedToServer()
    {
        print("Established connection");
        wasWaitingForConnection = false;
        if(!GARTANEX_WatchingClient.IsThereInstance())
        { 
            // A player logs in with its client id and a watcher with the room it watches; both
            // RPCs go only to the server.
            GetComponent<NetworkView>().RPC("Client_Login", RPCMode.Server, ClientMainServerConnection.ClientUUID);
        }
        else
        {
            GetComponent<NetworkView>().RPC("Client_WatchingClientLogin", RPCMode.Server, GARTANEX_WatchingClient.Instance.WatchingRoomID);
        }
        isConnected = true;
        disconnecttime = 0;
        OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.ShowOnlineErrorMessage;
        OnlineSetupControl.OnlineErrorMessage = "Other players could not connect to server!";
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // A watcher returns here before isConnected is cleared, so it neither times out nor leaves
        // the scene.
        if(GARTANEX_WatchingClient.IsThereInstance())
        {
            return;
        }
        isConnected = false;

        if(!isAllowedToExit)
        { 
        }

        // Avoids starting a second level load when a disconnect arrives while one is already under
        // way.
        if (!Application.isLoadingLevel)
            Application.LoadLevel(OnlineSetupLevelName);
    }

    public bool IsConnected()
    {
        return isConnected;
    }

    public bool IsAllowedToExit()
    {
        return isAllowedToExit;
    }

    void OnDestroy()
    {
        // Averages are reported only when at least one sample was taken, so the divisions never
        // divide by zero; latency is converted from seconds to milliseconds.
        if (trackNetworkCounter > 0)
        {
            ASGlobal.Instance.TrackEvent("NetworkQuality", "Zone_" + OnlineSetupControl.ZoneName, "Ping", Mathf.RoundToInt(trackPing / trackNetworkCounter)); ;
            ASGlobal.Instance.TrackEvent("NetworkQuality", "Zone_" + OnlineSetupControl.ZoneName, "Latency", Mathf.RoundToInt(trackLatency * 1000 / trackNetworkCounter)); ;
        }
        Network.Disconnect();
    }

	public void SetGameCreated() {

		if(TwoPlayerFunSettings.GetSoundOn() && Sound_StartingOnlineGame != null) {
			AudioSource.PlayClipAtPoint(Sound_StartingOnlineGame, Vector3.zero);
		}
		ServerInfoText.Instance.CenterTextBox.SetActive(false);
		wasWaitingForOtherPlayers = false;
        OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.ShowOnlineErrorMessage;
        OnlineSetupControl.OnlineErrorMessage = "Lost connection to Gameserver!";
    }

    bool wasWaitingForOtherPlayers;
    bool wasWaitingForConnection;
	protected float Client_TimeToServerInfoUpdate = 0;

    int trackNetworkCounter = 0;
    float trackLatency = 0;
    float trackPing = 0;
    public void UpdateServerInfoText() {
        Client_TimeToServerInfoUpdate -= Time.deltaTime;
		if(Client_TimeToServerInfoUpdate < 0)
		{
            string infotext = string.Empty;
			if(IsConnected() && Network.connections.Length > 0) {
				// Latency equals EstimatedTravelTime plus one send interval plus 0.02 s, because
				// playback time subtracts exactly those from Network.time; ping is read from the
				// first connection only.
				double latency = Network.time - GetCurrentPlaybackTime();
				int ping = Network.GetAveragePing(Network.connections[0]);
				infotext = "Ping "+ping+"\n";
				ServerInfoText.Instance.TopText.text = infotext;

				trackNetworkCounter ++;
				trackLatency += (float)latency;
				trackPing += ping;

			}
            
            // The countdown shows the seconds left before Update gives up: after 3.6 s without a
            // connection it reads 11s.
            if (wasWaitingForConnection)
            {
                infotext = "Waiting for Connection ("+ Mathf.RoundToInt( MaxConnectionWaitTime - disconnecttime)+"s)";
                ServerInfoText.Instance.CenterText.text = infotext;
            }
            else if(wasWaitingForOtherPlayers)
            {
                infotext = "Waiting for other Players";
                ServerInfoText.Instance.CenterText.text = infotext;
            }
			// Throttles the text refresh and the quality sampling to once every 0.25 s.
			Client_TimeToServerInfoUpdate = 0.25f;
		}
	}

	// Update is called once per frame
	void Update () {
        TwoPlayerFunSettings.UpdateRateTime();

        // A watcher whose code checks out gets no disconnect timeout; one whose code failed never
        // connects and times out below like any client.
        if (GARTANEX_WatchingClient.IsThereInstance() && GARTANEX_WatchingClient.Instance.IsCodeOK())
        {
            disconnecttime = 0;
        }

        if (!isConnected)
        {
            disconnecttime += Time.deltaTime;
        }
        else {
            disconnecttime = 0;
        }
        // After 15 s without a connection the client falls back to the setup scene, which then
        // shows whichever message was set last.
        if(disconnecttime > MaxConnectionWaitTime) {
            Application.LoadLevel("OnlineGameSetup");
        }
        

        UpdateServerInfoText();
	}


	//local client prediction
	const int FirstTravelTimesArraySize = 15;
	/// <summary>
	/// The first estimate comes after 15 samples; after that the buffer holds 50, so each later
	/// estimate takes 50 samples.
	/// </summary>
	const int TravelTimesArraySize = 50;
	const float MaxEstLatency = 0.4f;
	private float EstimatedTravelTime = 0.15f;
	private float[] TravelTimes = new float[FirstTravelTimesArraySize];
	private int CurrentTravelTimesID = 0;
	private float avgPlayback = 0.2f;
	public float GetEstimatedTravelTime() { return EstimatedTravelTime; }

	public double GetCurrentPlaybackTime() {
			// With EstimatedTravelTime 0.15 and a send rate of 20, playback runs 0.15 + 0.05 +
			// 0.02 = 0.22 s behind Network.time.
			return (Network.time-EstimatedTravelTime-1f/Network.sendRate-0.02f);
	}

	/// <summary>
	/// Each call stores one sample. When the buffer is full it is sorted, and the value at 80 % of
	/// its length becomes the estimate, capped at 0.4 s: index 12 of 15, or index 40 of 50. Sorting
	/// reorders the slots, but the write index restarts at 0, so every slot is overwritten before
	/// the next sort.
	/// </summary>
	public void UpdateEstimatedTravelTime(float newtraveltime) {
			TravelTimes[CurrentTravelTimesID++] = newtraveltime;
			if(CurrentTravelTimesID >= TravelTimes.Length) {
				CurrentTravelTimesID = 0;
				System.Array.Sort(TravelTimes);
				float est = TravelTimes[(int)(TravelTimes.Length*0.8f)];
				if(TravelTimes.Length != TravelTimesArraySize)
				{
					// Only the first fill replaces the 15-slot buffer with a 50-slot one; later
					// fills reuse it.
					TravelTimes = new float[TravelTimesArraySize];
				}
				EstimatedTravelTime = Mathf.Min(est, MaxEstLatency);
			}
	}

}
