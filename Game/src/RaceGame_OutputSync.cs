/*
 * Mirrors a server-run race game on a pure client. Host RPCs create local car copies, position
 * markers and steering controls, and each synced object is stored in Client_ID2ObjectData under
 * the host's object id. Update drives their interpolation and the result buttons. A car must be
 * registered by Client_AddRaceCar before Client_SpawnCar, or before Client_AddInputControl if the
 * controls are to be bound to it. OnSerializeNetworkView adds an audience-volume byte ahead of the
 * base class's data.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class RaceGame_OutputSync : A42Game_OuputSync
{
	/// <summary>
	/// Set in Awake and read for the maximum steer speed when building controls and for the
	/// audience volume when writing the stream.
	/// </summary>
	private RaceGame game;
	/// <summary>
	/// Created only on a pure client in Start, so it stays null on the server and the read path in
	/// OnSerializeNetworkView leaves the volume alone.
	/// </summary>
	private AudioSource audience;
	

	void Awake ()
	{
		// The inherited box is handed to every sync object this class creates.
		allowedPositionBox = GetComponent<BoxCollider> ();
		game = GetComponent<RaceGame> ();
	}

	void Start ()
	{
		// The clip is assigned but not started here; playback begins when a serialized volume
		// above 0.001 arrives.
		if(Network.isClient && !Network.isServer){
				GameObject go = new GameObject ("Audience");
				go.transform.parent = transform;
				audience = go.AddComponent<AudioSource>();
				audience.loop = true;
				audience.clip = Singleton<GARTANEX_GameCreator>.Instance.RaceGameClip_Audience;
		}
	}

	/// <summary>
	/// Target of the RPC sent at the end of Client_AddInputControl; it does nothing in this class.
	/// </summary>
	[RPC]
	void Server_AddInputReceiver (NetworkViewID nvid, int localplayerid, NetworkMessageInfo info)
	{
		
	}

	/// <summary>
	/// Builds on-screen steering controls for one local player, wraps them in a RaceGame_InputSync
	/// with a freshly allocated view id, binds it to the car if that car is already known, and
	/// reports the id and local player id to the server.
	/// </summary>
	[RPC]
	void Client_AddInputControl (int localplayerid, int positionid, bool topbottomcontrols, Vector3 teamcolor, Vector3 playercolor, bool reliable, int controlledobjectid, NetworkMessageInfo info)
	{
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}
		
		//spawn local object
		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.RaceGamePrefab_Controls);
		VehicleControls controls = go.GetComponent<VehicleControls> ();
		
		ColliderButton colliderButton = controls.GetComponent<ColliderButton> ();
		// Top/bottom layout: position 0 aligns left and any other aligns right; the rotation in
		// radians gives -90° for position 0 and +90° for position 1.
		if (topbottomcontrols) {
			colliderButton.HorizontalAlign = (ColliderButton.HorizontalAlignType)(positionid == 0 ? 0 : 1);
			colliderButton.VerticalAlign = ColliderButton.VerticalAlignType.Center;			
			
			colliderButton.transform.rotation = Quaternion.EulerRotation (0, 0, -Mathf.PI/2 + positionid*Mathf.PI);
			
			Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.35f;
			Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.22f;
		} else {
			// Corner layout: positionid / 2 picks the horizontal side and positionid % 2 the
			// vertical one; for example, position 3 gives horizontal 1 and vertical 0 and is
			// rotated 180° below, as is every odd position.
			colliderButton.HorizontalAlign = (ColliderButton.HorizontalAlignType)(positionid / 2 == 0 ? 0 : 1);
			colliderButton.VerticalAlign = (ColliderButton.VerticalAlignType)(positionid % 2 != 0 ? 0 : 1);						
			
			Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.2f;
			Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.35f;
			
			if (positionid % 2 == 1) {
				colliderButton.transform.rotation = Quaternion.EulerRotation (0, 0, Mathf.PI);
			}
		}
		
		controls.DirectionControlAngle = 0;
		// The steer speed from the game is multiplied by Rad2Deg before it becomes the controls'
		// maximum angle velocity.
		controls.DirectionControlMaxAngleVelocity = game.GetMaxSteerSpeed() * Mathf.Rad2Deg;
		controls.DirectionControlAcceleration = 100000;
		controls.InputColor = NetworkUtils.ToColor(teamcolor);
		controls.SecondaryColor = NetworkUtils.ToColor (playercolor);
		controls.UpdateColors();
		controls.SetMode (VehicleControls.Mode.WaitReady);

		var nvid = Network.AllocateViewID();
		// Created with no output; RaceGameOutput is set on the next line instead.
		RaceGame_InputSync inputsync = RaceGame_InputSync.Create(nvid, reliable, controls, null);
		inputsync.RaceGameOutput = this;
		
		//look for local objects to be controlled and add inputsync		
		if( Client_ID2ObjectData.ContainsKey(controlledobjectid)){
			CarPhysics cp =  Client_ID2ObjectData[controlledobjectid].gameObject.GetComponent<CarPhysics>();

			cp.Controller = inputsync;
		
			// Starts the steering dial at the car's current heading.
			controls.DirectionControlAngle = cp.transform.eulerAngles.z;
		}

		GetComponent<NetworkView> ().RPC ("Server_AddInputReceiver", RPCMode.Server, nvid, localplayerid);
		
		
	}
	
	/// <summary>
	/// Instantiates the client copy of a car, removes its FSBodyComponent, places it at pos
	/// relative to this object and registers it as a RaceCarSync; Dictionary.Add throws on an
	/// object id that is already present.
	/// </summary>
	[RPC]
	void Client_AddRaceCar (int objectid, Vector3 pos, Quaternion rotation, Vector3 color1, Vector3 color2, bool showteamcolor, NetworkMessageInfo info)
	{
		if (Network.isServer) {
			return;
		}
		
		GameObject go = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.RaceGamePrefab_Car);
		CarPhysics car = go.GetComponent<CarPhysics> ();
		car.MainColor = NetworkUtils.ToColor (color1);
		if (showteamcolor) {
			car.TeamColor = NetworkUtils.ToColor (color2);
		}
		GameObject.Destroy (car.GetComponent <FSBodyComponent>());
				
		car.transform.position = pos + transform.position;
		car.transform.rotation = rotation;
		
		RaceCarSync carSync = new RaceCarSync (car.gameObject, objectid, transform.position, allowedPositionBox);
		
		Client_ID2ObjectData.Add (objectid, carSync);
	}
	
	/// <summary>
	/// Teleports a registered car; the indexer throws if objectid was never added. Buffered packets
	/// are cleared first, and a local controller's steering angle is reset to the new heading
	/// before the car is activated.
	/// </summary>
	[RPC]
	void Client_SpawnCar (int objectid, Vector3 pos, Quaternion rotation, NetworkMessageInfo info)
	{
		if (Network.isServer) {
			return;
		}
		SyncObjectBase carSync;
		carSync = Client_ID2ObjectData [objectid];
		carSync.ClearPackets ();
		
		var carTransform = carSync.gameObject.transform;
		
		carTransform.position = pos + transform.position;
		carTransform.rotation = rotation;
		
		CarPhysics cp = carSync.gameObject.GetComponent<CarPhysics>();
		if(cp.Controller != null && cp.Controller.IsLocal()){
			cp.Controller.SetDirectionControlAngle(rotation.eulerAngles.z);
		}
		
		carTransform.gameObject.SetActive(true);
	}
	
	[RPC]
	void Client_SetGameFinished (NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}
		
		// Only automated test clients react: duration tests reload scene 0, and other test clients
		// quit.
		if (Singleton<GARTANEX_Client>.Instance.AutomatedTestClient) {
			if (Singleton<GARTANEX_Client>.Instance.DurationTestClient) {
				Application.LoadLevel(0);
			} else {
				Application.Quit ();
			}
		}
	}
	
	[RPC]
	void Client_AddPositionMarker (int objectid, Vector3 pos, Vector3 color, NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		
		// The marker is placed at pos relative to this object, synced as a plain GameObjectSync,
		// and added to the camera's visible set only if that camera singleton exists.
		var marker = GameObject.Instantiate (Singleton<GARTANEX_GameCreator>.Instance.RaceGamePrefab_PositionMarker, pos + transform.position, Quaternion.identity);
		
		Client_ID2ObjectData.Add (objectid, new GameObjectSync (marker, objectid, transform.position, allowedPositionBox));
		
		RaceGameTeamPositionMarker posmarker = marker.GetComponent<RaceGameTeamPositionMarker>();
		var teamColor = NetworkUtils.ToColor (color);
		posmarker.TeamColor = teamColor;
		if(Singleton<TwoPlayerFunCamera>.IsThereInstance()){
			Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(posmarker.transform);
		}
	}
	

	[RPC]
	void Client_RemoveObject (int objectid, NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		
		double timestamp = info.timestamp;		
		
		// Delay equals the message timestamp minus the current playback time, floored at 0. For
		// example, a timestamp of 10.5 against playback at 10.2 gives 0.3, while a timestamp
		// already passed gives 0.
		float delta = Mathf.Max((float)(timestamp - GetCurrentPlaybackTime()), 0);
		DestroyObject(objectid, delta);
		  
	}

	private void Update ()
	{
		// The server zeroes the inherited timer each frame and does no interpolation or button
		// handling.
		if (Network.isServer) {
			gameTimeLeft = 0;			
			return;
		}
		
		// Both buttons return to the setup scene, and Continue also disconnects.
		if(Singleton<GameResults>.Instance.RestartButton.GetClicked()){
			Application.LoadLevel("OnlineGameSetup");
		}
		else if(Singleton<GameResults>.Instance.ContinueButton.GetClicked()){
			Application.LoadLevel("OnlineGameSetup");
			Network.Disconnect();
		}
		UpdateInterpolations();
	}
	
	private double GetCurrentPlaybackTime()
	{
		return Singleton<GARTANEX_Client>.Instance.GetCurrentPlaybackTime ();
	}

	protected override void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info)
	{
		// A char carries one 0–255 volume step. The writer maps audienceVolume, clamped to 0..1,
		// times 255, so 0.5 becomes 128. The reader stops the source when the master multiplier is
		// at most 0.05. Otherwise it plays once the step exceeds 0.001 and scales the volume by
		// the multiplier, but it never stops the source when the step falls to 0.
		char audiencevolume = '\0';
		
		if (stream.isWriting) {
			audiencevolume = (char)Mathf.RoundToInt(Mathf.Clamp01(game.audienceVolume)*255);		
		}

		
		stream.Serialize (ref audiencevolume);
		
		if (stream.isReading) {
			if(audience != null){
				float allvolume = TwoPlayerFunSettings.GetVolumeMultiplier();
				if(allvolume <= 0.05f){
					if(audience.isPlaying){
						audience.Stop();
					}
				}else{

					float volume = (float)audiencevolume/255;
				
					if(volume > 0.001f && !audience.isPlaying){
						audience.Play();
					}

					audience.volume = allvolume * volume;
				}
			}
		}			

	
		// Runs after the volume byte so that writer and reader read and write the fields in the
		// same order.
		base.OnSerializeNetworkView (stream, info);
		
	}
	
}
