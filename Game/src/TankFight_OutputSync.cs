/*
 * Client-side mirror of a tank match, built on A42Game_OuputSync. Server RPCs create tanks and
 * shells as local copies without FSBodyComponent, register them in Client_ID2ObjectData under the
 * server's object id, respawn and destroy them, and toggle engines. Client_AddInputControl builds
 * the local control pad, links it to its tank through a new TankFight_InputSync, and reports the
 * new view ID back to the server. On the server Update only publishes the remaining game time. On
 * clients it handles the result buttons and advances interpolation.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class TankFight_OutputSync : A42Game_OuputSync {

	bool enginesOn = false;

	TankFightGame game;

	void Awake()
	{	
		// Passed to each sync object as the area its positions are allowed in.
		allowedPositionBox = GetComponent<BoxCollider> ();

		game = GetComponent<TankFightGame> ();
	}

	void Start()
	{

		// Start points are only needed where tanks are spawned, so pure clients remove them.
		if (Network.isClient == true && Network.isServer == false) {
			TankStartPoint[] points = GetComponentsInChildren<TankStartPoint>();
			foreach(TankStartPoint sp in points)
				Destroy(sp.gameObject);
		}
	}

	[RPC]
	private void Server_AddTankFightInputReceiver(NetworkViewID nvid, int localplayerid, NetworkMessageInfo info)
	{
	}

	[RPC]
	private void Client_AddInputControl(int localplayerid, int positionid, bool landscapeorientation, Vector3 teamcolor, Vector3 playercolor, bool reliable, int tankid, NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;
		if (info.sender != Network.connections [0])		
			return;			

		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.TankFightPrefab_Control);
		VehicleControls controls = go.GetComponent<VehicleControls> ();		
		ColliderButton cb = controls.GetComponent<ColliderButton> ();
		// positionid picks the pad's screen corner: positionid/2 picks the horizontal side and odd
		// or even picks the vertical side. For example, 3 gives horizontal 1 and vertical 0.
		cb.HorizontalAlign = (ColliderButton.HorizontalAlignType)((positionid / 2) == 0 ? 0 : 1);
		cb.VerticalAlign = (ColliderButton.VerticalAlignType)((positionid % 2) != 0 ? 0 : 1);
		
		float rotation = 0;
		// Portrait turns the pad by a quarter turn, so the collider's x and y extents are swapped
		// to match.
		if (landscapeorientation == false) {		
			rotation -= (float)System.Math.PI/2.0f;

		
			BoxCollider bc = cb.GetComponent<BoxCollider>();
			bc.extents = new Vector3(bc.extents.y, bc.extents.x, bc.extents.z);

		}
		
		// Odd positions face the other way, adding half a turn. For example, portrait with
		// position 1 gives -π/2 + π = π/2, which is 90 degrees.
		if((positionid % 2) == 1)
		{
			rotation += (float)System.Math.PI;
		}
		
		// rotation is in radians here and is converted with Rad2Deg for the direction control
		// below.
		cb.transform.rotation = Quaternion.EulerRotation (0, 0, rotation);

		controls.InputColor = NetworkUtils.ToColor(teamcolor);
		controls.SecondaryColor = NetworkUtils.ToColor (playercolor);
		controls.UpdateColors ();

		controls.SetMode (VehicleControls.Mode.WaitReady);

		NetworkViewID nvid = Network.AllocateViewID ();
		TankFight_InputSync cinput = TankFight_InputSync.Create (nvid, reliable, controls, null);
		cinput.TankFightOutput = this;



		if (Client_ID2ObjectData.ContainsKey (tankid)) {
			TankPhysics tphysics = Client_ID2ObjectData [tankid].gameObject.GetComponent <TankPhysics>();
			tphysics.ControllerInput = cinput;
			controls.DirectionControlAngle = rotation * Mathf.Rad2Deg;
			// 2.8 rad/s and 20 rad/s² converted to degrees, about 160°/s and 1146°/s².
			controls.DirectionControlMaxAngleVelocity = 2.8f * 180.0f / (float)System.Math.PI;
			controls.DirectionControlAcceleration = 20.0f * 180.0f / (float)System.Math.PI;

			tphysics.DirectionArrow.gameObject.SetActive(true);

		}				
		// Sends the fresh view ID to the server so it can attach its receiving side of this input.
		GetComponent<NetworkView> ().RPC ("Server_AddTankFightInputReceiver", RPCMode.Server, nvid, localplayerid);


	}
		
	[RPC]
	private void Client_AddTank(int objectid, Vector3 pos, Quaternion rotation, Vector3 color1, Vector3 color2, NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;			

		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.TankFightPrefab_Tank);

		TankPhysics tf =  go.GetComponent<TankPhysics>();

		tf.MainBodyColor = NetworkUtils.ToColor (color1);
		tf.TurretColor = NetworkUtils.ToColor (color2);		
		// Uses the last engine state received, so tanks added after Client_SetEngines still match.
		tf.SetEngines(enginesOn);
		
		// Without the physics body the copy is moved only by synced data.
		Destroy (tf.GetComponent<FSBodyComponent>());
		
		// Server positions are relative to this game object, so its position is added.
		tf.transform.position = pos + transform.position;		
		tf.transform.rotation = rotation;
		Client_ID2ObjectData.Add (objectid, new TankObjectSync(tf.gameObject, objectid, transform.position, allowedPositionBox));
	}

	[RPC]
	private void Client_AddShell(int objectid, Vector3 pos, Vector3 color, NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;			
		
		GameObject go = GameObject.Instantiate(Singleton<GARTANEX_GameCreator>.Instance.TankFightPrefab_Shell, pos + transform.position, Quaternion.identity);
				
		// The shell starts inactive.
		go.SetActive (false);
		Client_ID2ObjectData.Add (objectid, new GameObjectSync(go, objectid, transform.position, allowedPositionBox));
				
		Destroy (go.GetComponent<FSBodyComponent>());
		
		RageSpline rs = go.GetComponent<RageSpline>();
		rs.fillColor1 = NetworkUtils.ToColor (color);
		rs.RefreshMesh (false, false, false);
	}

	[RPC]
	private void Client_DestroyShell(int objectid, bool sound, NetworkMessageInfo info)
	{		
		if (Network.isServer == true)
			return;			

		double sentTime = info.timestamp;
		
		// Delays destruction until interpolated playback reaches the send time. For example, sent
		// at 10.3 with playback at 10.1 gives 0.2 s, and a negative result becomes 0.
		float delay = Mathf.Max((float)(sentTime - GetCurrentPlaybackTime()), 0); 
		DestroyObject (objectid, delay);
	}
			
	[RPC]
	private void Client_SpawnTank(int objectid, Vector3 pos, Quaternion rotation, NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;		

		
		SyncObjectBase sob = Client_ID2ObjectData[objectid];
		// Drops buffered states so the tank does not interpolate from its old spot to the spawn
		// point.
		sob.ClearPackets ();

		Transform t = sob.gameObject.transform;
		t.position = pos + transform.position;
		t.rotation = rotation;

		t.gameObject.SetActive (true);

		TankPhysics tphysics = sob.gameObject.GetComponent <TankPhysics>();
		// Only the local player's pad is turned to the tank's spawn heading.
		if (tphysics.ControllerInput != null && tphysics.ControllerInput.IsLocal()) {
			tphysics.ControllerInput.SetDirectionControlAngle(rotation.eulerAngles.z);
		}
	}

	[RPC]
	private void Client_SetGameFinished(NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;			
		if (info.sender != Network.connections [0])
			return;
		if (Singleton<GARTANEX_Client>.Instance.AutomatedTestClient) {
						if (Singleton<GARTANEX_Client>.Instance.DurationTestClient) {
								Application.LoadLevel (0);
						} else {

								Application.Quit ();
						}
				}

	}

	[RPC]
	void Client_SetEngines(bool on, NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;			
		if (info.sender != Network.connections [0])
			return;
		
		
		enginesOn = on;
		print ("Received turn engines " + on);
		foreach (SyncObjectBase sob in Client_ID2ObjectData.Values) {
			TankPhysics tphysics = sob.gameObject.GetComponent <TankPhysics>();
			if(tphysics != null)
			{
				tphysics.SetEngines(enginesOn);
				print ("Settings engine of " + tphysics + " " + on);
			}
		}		
	}

	void Update()
	{			
		if(Network.isServer == true)
		{		
			gameTimeLeft = game.GetGameTimeLeft();
		}
		
		else if (Network.isServer == false) {
			// The two result buttons both load the setup scene; Continue also disconnects.
			if(Singleton<GameResults>.Instance.RestartButton.GetClicked())
			{				
				Application.LoadLevel("OnlineGameSetup");
				
			}else if(Singleton<GameResults>.Instance.ContinueButton.GetClicked())
			{				
				Application.LoadLevel("OnlineGameSetup");
				Network.Disconnect();

			}
			
			UpdateInterpolations ();							
		}			
	}

	double GetCurrentPlaybackTime()
	{				
		return Singleton<GARTANEX_Client>.Instance.GetCurrentPlaybackTime ();
	}
	
	protected override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		base.OnSerializeNetworkView (stream, info);
	}







}
