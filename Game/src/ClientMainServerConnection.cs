/*
 * Client side of the main-server link. Each public request builds a MessageRoot whose Data is a
 * string or a dictionary of string values, and sends it on a MainServerConnection, opening one
 * first if needed. Update drains incoming messages every frame and routes each one to the
 * OnlineSetupControl dialogs, to the GameStart_ fields that report matchmaking progress, or to a
 * one-shot ranking slot read by GetLastRankingResponse. A StartGame message hands the game server
 * address and password to GARTANEX_Client, drops the link and loads the game scene. Once the
 * server reports ClientOutOfDate, every request and Connect stop at an error dialog for the rest
 * of the session.
 */
using UnityEngine;
using System.Collections.Generic;


public class ClientMainServerConnection : Singleton<ClientMainServerConnection> {
    private const int ClientProtocolVersion = 3;
	/// <summary>
	/// Static so it survives reconnects; set from the server's ConnectionAccepted reply and sent
	/// back as LastUUID.
	/// </summary>
	public static string ClientUUID;
    private MainServerConnection connection;

    /// <summary>
    /// Static; kept while disconnected and sent with the next RequestClientConnection.
    /// </summary>
    private static string teamName;
	
	[HideInInspector]
	public bool GameStart_FoundOpponents;
	[HideInInspector]
	public float GameStart_ReceiveTime;
	[HideInInspector]
	public int GameStart_PercentReady;
	[HideInInspector]
	public int GameStart_ScheduledTime = -1;
	
	[HideInInspector]
	public bool GameStart_ReceivedStartCommand;

    void Start() {
       
    }

    private void Connect() {
        if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }

        // Any open link is closed before it is replaced, so only one connection is live.
        if (connection != null && connection.IsConnected()) {
            connection.CloseConnection();
        }
        connection = new MainServerConnection(42424242, 123);
        // The handshake goes out right away, ahead of any request the caller sends next on the
        // same link.
        RequestClientConnection();
        connectionAccepted = false;
    }
    
    private void ConnectIfNotConnected() {
        if (!IsClientConnected()) {
            Connect(); 
        }
    }

    public void GetZones() {
        if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }

        ConnectIfNotConnected();

        var message = new MessageRoot("GetZones");
        connection.SendMessage(message);
    }

    public void GetGamePlayerCounts(string zone) {
        if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }

        ConnectIfNotConnected();

        var message = new MessageRoot("RequestGamePlayerCounts");
        message.Data = zone;
        connection.SendMessage(message);
    }

    public Dictionary<string, object> GetLastRankingResponse() {
        // Consume-once: the stored response is cleared, so a second call returns null until a new
        // RankingResponse arrives.
        var response = lastRankingResponse;
        lastRankingResponse = null;
        if (response == null) {
            return null;
        }
        return AsDictionary(response.Data);
    }

    public void RequestGame(string zone, TwoPlayerFunGlobal.GameType gameType, int localplayercount, int mapid, bool isAAutoTestClient) {
		
		// Progress fields are reset before the out-of-date check, so the UI sees a clean state
		// even when the request is refused.
		GameStart_ScheduledTime = -1;
		GameStart_FoundOpponents = false;
		GameStart_PercentReady = 0;
		GameStart_ReceivedStartCommand = false;
		if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }

        ConnectIfNotConnected();

        var message = new MessageRoot("RequestGame");
        var dict = new Dictionary<string, object>();

        // AllGame sends no Game key, and then MapID is left out too; a negative mapid also omits
        // it.
        if (gameType != TwoPlayerFunGlobal.GameType.AllGame) {
            dict.Add("Game", TwoPlayerFunGlobal.GameType2String(gameType));
            if (mapid >= 0) {
                dict.Add("MapID", string.Empty + mapid);
            }
        }


        dict.Add("Zone", zone);
        // Numbers go over the wire as decimal strings, so 2 players becomes "2".
        dict.Add("LocalPlayerCount", string.Empty + localplayercount);
        if (isAAutoTestClient) {
            dict.Add("IsAutomatedTestClient", "TRUE");
        }
		GameStart_ReceivedStartCommand = false;

        message.Data = dict;
        connection.SendMessage(message);
    }

    public void ResetRankings() {
        if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }

        ConnectIfNotConnected();
        
        var message = new MessageRoot("ResetRankings");
        connection.SendMessage(message);
    }
    private MessageRoot lastRankingResponse;
    public void RequestRanking(string zone, TwoPlayerFunGlobal.GameType gametype, int offset = -1) {
        // Cleared up front so GetLastRankingResponse cannot return a reply to an earlier request.
        lastRankingResponse = null;
        if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }
        ConnectIfNotConnected();
        
        var message = new MessageRoot("RequestRanking");
        var dict = new Dictionary<string, object>();
        message.Data = dict;

		if (gametype != TwoPlayerFunGlobal.GameType.AllGame) {
			dict.Add("Game", TwoPlayerFunGlobal.GameType2String(gametype));
		}
        dict.Add("Zone", zone);
        dict.Add("MaxResults", string.Empty + 16);

        // The default -1 leaves StartOffset out.
        if (offset != -1) {
            dict.Add("StartOffset", string.Empty + offset);
        }

        connection.SendMessage(message);
    }

    private bool connectionAccepted = false;
    private bool clientOutOfDate;
    public void Disconnect() {
        connectionAccepted = false;
        if (connection != null && connection.IsConnected()) {
            connection.CloseConnection();
        }
    }

    public float GetConnectionIdleTime() {
        if (connection != null && connection.IsConnected()) {
            return connection.GetConnectionIdleTime();
        }
        // Zero when there is no open link.
        return 0f;;
    }

    public bool IsClientConnected() {
        return connection != null && connection.IsConnected();
    }
    
    public void UpdateTeamname(string teamname) {
        teamName = teamname;
        // When offline the name is only stored; RequestClientConnection includes it on the next
        // connect.
        if (IsClientConnected()) {
            var message = new MessageRoot("UpdateTeamname");
            message.Data = teamName;
            connection.SendMessage(message);
        }
    }
    
    public void RequestClientConnection() {
        if (clientOutOfDate){
            Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);
            return;
        }
        var message = new MessageRoot("RequestClientConnection");
        var dict = new Dictionary<string, object>();
        message.Data = dict;
        
        // A stored UUID takes precedence over the static one; it is only ever written in the
        // editor, in ProzessMessages.
        if (PlayerPrefs.HasKey("LastCLientUUID")) {
            ClientUUID = PlayerPrefs.GetString("LastCLientUUID");
        }
        
        if (teamName != null) {
            dict.Add("Teamname", teamName);
        }
        if (ClientUUID != null) {
            dict.Add("LastUUID", ClientUUID);
        }
        if (TwoPlayerFunSettings.GetFullVersion()) {
            // Only the key's presence carries meaning; its value is empty.
            dict.Add("FullVersion", string.Empty);
        }
        dict.Add("ClientVersion", string.Empty + ClientProtocolVersion);

        connection.SendMessage(message);
    }

    public static string AsString(object data) {
        // Plain casts: a value of another type throws InvalidCastException, and null passes
        // through as null.
        return (string) data;
    }

    public static List<object> AsList(object data) {
        return (List<object>) data;
    }

    public static Dictionary<string, object> AsDictionary(object data) {
        return (Dictionary<string, object>) data;
    }
    
    private void ProzessMessages() {
        // Drains every queued message in one call, so several replies can be handled in one
        // Update.
        while (connection.HasMessage()) {
            var msg = connection.GetNextMessage();
            if ("ConnectionAccepted".Equals(msg.MessageName)) {
                ClientUUID = (string) msg.Data;
                // Persisting the UUID is limited to the Unity editor on macOS and Windows.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
                    PlayerPrefs.SetString("LastCLientUUID", ClientUUID);
                }
                connectionAccepted = true;
            } else if ("ClientOutOfDate".Equals(msg.MessageName)) {
                clientOutOfDate = true;
                // The flag is set before Disconnect, so later requests stop at the error dialog
                // instead of reconnecting.
                Disconnect();
                Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("You need to update your client to play online!", true);

            } else if ("GeneralServerError".Equals(msg.MessageName)) {
                var error = AsString(msg.Data);
                Disconnect();
                Singleton<OnlineSetupControl>.Instance.ErrorText.text = error;
                Singleton<OnlineSetupControl>.Instance.DialogError_TryUpdateButton.SetActive(false);
                // Returning to the first menu comes before SetDialog, so the error dialog is the
                // one selected last.
                Singleton<OnlineSetupControl>.Instance.GoBackToFirstMenu();
                Singleton<OnlineSetupControl>.Instance.SetDialog(Singleton<OnlineSetupControl>.Instance.Dialog_Error);
            } else if ("NoServersError".Equals(msg.MessageName)) {
                Singleton<OnlineSetupControl>.Instance.ShowErrorDialog("No available servers in this Gaming Zone. Try again later!", false);
                Disconnect();
            } else if ("ZonesList".Equals(msg.MessageName)) {
                var list = Singleton<OnlineSetupControl>.Instance.Dialog_ZoneSelection.GetComponent<ZoneSelectionList>();
                var zones = AsDictionary(msg.Data);
                list.SetZones(zones);
            } else if ("ZonesGamePlayerCounts".Equals(msg.MessageName)) {
                var data = AsDictionary(msg.Data);
                var panelCtrl = Singleton<OnlineSetupControl>.Instance.Dialog_GameSelection.GetComponent<GameSelectionPanelControl>();
                panelCtrl.UpdatePlayerCounts(data);
            } else if ("WaitForGameStart".Equals(msg.MessageName)) {
                Dictionary<string, object> resp = AsDictionary(msg.Data);
                // Readiness must be the string "true"; SecondsLeft is only parsed then and must be
                // a decimal integer, or int.Parse throws.
                GameStart_FoundOpponents = resp.ContainsKey("IsGameReady") && resp["IsGameReady"].Equals("true");
				if (GameStart_FoundOpponents) {
	                GameStart_ScheduledTime = int.Parse((string)resp["SecondsLeft"]);
				}
                // Stored alongside GameStart_ScheduledTime so a countdown can be computed from
                // real time since this reply.
                GameStart_ReceiveTime = Time.realtimeSinceStartup;
            } else if ("StartGame".Equals(msg.MessageName)) {
                print("Starting Game!");
                Dictionary<string, object> resp = AsDictionary(msg.Data);
                string ip = AsString(resp["Ip"]);
                int port = int.Parse(AsString(resp["Port"]));

                GARTANEX_Client.ServerIP = ip;
                GARTANEX_Client.ServerPort = port;
                GARTANEX_Client.Password = AsString(resp["Password"]);
				GameStart_ReceivedStartCommand = true;
                // The main-server link is closed before the scene change; the address, port and
                // password stay in GARTANEX_Client's static fields across the load.
                Disconnect();
                Application.LoadLevel("ClientGameScene");
            } else if ("RankingResponse".Equals(msg.MessageName)) {
                lastRankingResponse = msg;
            }
        }
    }
    
    void Update () {
        // Does nothing until a request first creates a connection.
        if (connection == null) return;
        ProzessMessages();
    }
}
