/*
 * Mirrors a server-run soccer game on a client. Host RPCs create local copies of players and the
 * ball, parented under this object and registered in Client_ID2ObjectData, plus one TouchField
 * control per local player. The ball and the target player must be added before
 * Client_AddInputControl, which reads both. Start tints the goals with team colors, and
 * OnSerializeNetworkView sends a ball-to-goal distance for the sound control ahead of the base
 * class's data.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class Soccer_OutputSync : A42Game_OuputSync
{
	/// <summary>
	/// Set by Client_AddSoccerBall; its model becomes the GameBall of every control field created
	/// later.
	/// </summary>
	private SoccerBall clientSoccerBall;
	private SoccerGame game;
	
	[RPC]
	
	void Server_AddInputReceiver (NetworkViewID nvid, int localplayerid, NetworkMessageInfo info)
	{
		
	}
	
	void ColorGoals ()
	{
		// Each goal takes its team color by GoalID, at alpha 0.8 for the filled mesh and 0.5 for
		// its outline lines, and the meshes are refreshed to show the new colors.
		SoccerGoal[] goals = transform.GetComponentsInChildren<SoccerGoal> ();
		
		foreach (SoccerGoal goal in goals) {
	
			Color gtcolor = TwoPlayerFunSettings.GetTeamColor (goal.GoalID);
			
			gtcolor.a = 0.8f;
			goal.GoalMesh.fillColor1 = gtcolor;
			goal.GoalMesh.RefreshMesh (false, false, false);
			
			gtcolor.a = 0.5f;
			foreach (RageSpline line in goal.ColoredLines) {
				line.outlineColor1 = gtcolor;
				line.RefreshMesh (false, false, false);
			}
			
			
		}
	}
	
	
	[RPC]
	void Client_AddInputControl (int localplayerid, Vector3 viewportpos, float controlrotation, Vector3 teamcolor, Vector3 playercolor, int soccerplayerid, bool reliable, NetworkMessageInfo info)
	{
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}
		
		if (Network.isServer) {
			return;
		}
		
		//spawn local object
		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.SoccerGamePrefab_Control);
		TouchField controls = go.GetComponent<TouchField> ();
		controls.ViewportPos = viewportpos;
		controls.ControlRotation = controlrotation;
		controls.FillColor = NetworkUtils.ToColor (teamcolor);
		controls.OutlineColor = NetworkUtils.ToColor (playercolor);
		controls.SetMode (TouchField.FieldMode.Waiting_Start);
		// Requires Client_AddSoccerBall to have run already, since clientSoccerBall is
		// dereferenced here.
		controls.GameBall = clientSoccerBall.SoccerBallModel.transform;
				
		var nvid = Network.AllocateViewID ();
		Soccer_InputSync inputsync = Soccer_InputSync.Create (nvid, reliable, controls, this);
		
		// Reports the newly allocated input view and the local player id to the server.
		GetComponent<NetworkView> ().RPC ("Server_AddInputReceiver", RPCMode.Server, nvid, localplayerid);
		
		// The indexer requires soccerplayerid to be registered by Client_AddSoccerPlayer before
		// this call.
		Client_ID2ObjectData [soccerplayerid].gameObject.GetComponent<SoccerPlayer> ().Controller = inputsync;
		
		
	}
	
	[RPC]
	
	void Client_AddSoccerPlayer (int objectid, Vector3 pos, Quaternion rotation, Vector3 teamcolor, Vector3 playercolor, NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		
		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.SoccerGamePrefab_Player);
		SoccerPlayer player = go.GetComponent<SoccerPlayer> ();
		player.OutlineColor = NetworkUtils.ToColor (playercolor);						
		player.FillColor = NetworkUtils.ToColor (teamcolor);

		// The body component is removed, and the copy is placed with local coordinates under this
		// object.
		GameObject.Destroy (player.GetComponent <FSBodyComponent>());
		player.transform.parent = transform;
		player.transform.localPosition = pos;
		player.transform.localRotation = rotation;
		
		// Dictionary.Add throws if objectid is already registered.
		SoccerPlayerSync result = new SoccerPlayerSync (player.gameObject, objectid, transform.position, allowedPositionBox);
		
		Client_ID2ObjectData.Add (objectid, result);
		
	}
	

	[RPC]
	void Client_AddSoccerBall (int objectid, Vector3 pos, Quaternion rotation, NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.SoccerGamePrefab_BallSmall);
		SoccerBall ball;
		ball = go.GetComponent<SoccerBall> ();

		ball.transform.parent = transform;
		GameObject.Destroy (ball.GetComponent <FSBodyComponent>());
		ball.transform.localPosition = pos;
		ball.transform.localRotation = rotation;

		clientSoccerBall = ball;
		
		Client_ID2ObjectData.Add (objectid, new SoccerBallSync (ball.gameObject, objectid, transform.position, allowedPositionBox));
		
	}

	[RPC]
	void Client_PlayGoalSound (NetworkMessageInfo info)
	{
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}

		Singleton<SoccerSoundControl>.Instance.Goal();
	}
	
	[RPC]
	void Client_StartGameSound (NetworkMessageInfo info)
	{
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}

		Singleton<SoccerSoundControl>.Instance.StartGame();
	}
	
	
	void OnDestroy ()
	{
		
	}
	
	void Awake ()
	{
		allowedPositionBox = GetComponent<BoxCollider> ();
		game = GetComponent<SoccerGame> ();
	}


	// Use this for initialization
	void Start ()
	{
		if (Network.isClient) {
			ColorGoals ();
		}
	}
	
	protected override void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info)
	{
		char ballgoaldist = '\0';
		
		if (stream.isWriting) {
			// The distance is clamped to 0..1 and scaled to 0..200 in one char; for example, 0.25
			// is sent as 50 and read back as 0.25.
			ballgoaldist = (char)Mathf.RoundToInt(Mathf.Clamp01(game.SoundBallGoalDistance)*200);		
		}
		
		stream.Serialize (ref ballgoaldist);
		
		if (stream.isReading) {
			if(Singleton<SoccerSoundControl>.IsThereInstance()){
				Singleton<SoccerSoundControl>.Instance.SetMinBallGoalDistance((float)ballgoaldist/200);
			}
		}
		
		base.OnSerializeNetworkView (stream, info);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Network.isServer) {
			gameTimeLeft = 0;			
			return;
		}
		
		UpdateInterpolations ();
		
		GameResults results = Singleton<GameResults>.Instance;
		
		if (results.ContinueButton.GetClicked () ) {
			Application.LoadLevel ("OnlineGameSetup");
			Network.Disconnect ();
		} else if (results.RestartButton.GetClicked ()) {
			// The server has already returned above, so the current level reloads only when this
			// instance is neither server nor client; a connected client goes back to setup.
			if (!Network.isClient) {
				Application.LoadLevel (Application.loadedLevelName);
			} else {
				Application.LoadLevel ("OnlineGameSetup");				
			}
			
		}
		
		
	}
	
}
