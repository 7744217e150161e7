/*
 * Bridges one player's tank controls between an owning client and the server. On the client that
 * holds a VehicleControls it polls the on-screen buttons each frame, streams movement state
 * through the observed NetworkView and sends Ready/Fire clicks as RPCs to the server. On the
 * server side the same component stores what arrives, and GetClickedReady/GetClickedFire hand each
 * received click out once. The server pushes mode, score and reload changes back as RPCs, which
 * are only accepted from the first connection. Sending waits until Client_AllowToSendData arrives.
 */
using UnityEngine;

public class TankFight_InputSync : MonoBehaviour
{
	/// <summary>
	/// Non-null only on the client that owns this input; IsLocal and every UI update branch on it.
	/// </summary>
	VehicleControls controls;

	public bool forwardTouched = false;
	public bool backTouched = false;
	public bool leftTouched = false;
	public bool rightTouched = false;
	[HideInInspector]
	public TankFight_OutputSync TankFightOutput;

	private bool clientClickedReady = false;
	private bool clientClickedFire = false;
	/// <summary>
	/// Counts down in Update, so it goes negative once the reload is over; the automated fire check
	/// relies on that.
	/// </summary>
	private float reloadTimeLeft = 0; 
	private float totalReloadTime = 0;


	float directionControlAngle = 0;
	TankFightGame game;

	string lastSetScoreText;

	/// <summary>
	/// Gates outgoing state and click RPCs until the server has sent Client_AllowToSendData.
	/// </summary>
	bool allowToSendData = false;

	VehicleControls.Mode lastSetControlsMode = VehicleControls.Mode.None;

	/// <summary>
	/// Without a view ID the object gets no NetworkView and never syncs. With one, making this
	/// component the observed target is what routes serialization into OnSerializeNetworkView, and
	/// reliable picks delta-compressed instead of unreliable sync. A null game leaves the object
	/// unparented.
	/// </summary>
	public static TankFight_InputSync Create(NetworkViewID nvid, bool reliable, VehicleControls controls, TankFightGame _game)
	{
		GameObject go = new GameObject ("ClientInput");
		TankFight_InputSync cinput = go.AddComponent<TankFight_InputSync> ();
		cinput.game = _game;
		if (cinput.game != null) {
			go.transform.parent =cinput.game.transform;		
		}

		if (nvid != NetworkViewID.unassigned) {
			go.AddComponent<NetworkView> ();
			go.GetComponent<NetworkView> ().viewID = nvid;
			go.GetComponent<NetworkView> ().stateSynchronization = reliable == true ? NetworkStateSynchronization.ReliableDeltaCompressed :NetworkStateSynchronization.Unreliable;
			go.GetComponent<NetworkView> ().observed = cinput;
		}
		cinput.controls = controls;
	
		return cinput;
	}

	public void SetControlsActive(bool v)
	{
		if (controls != null) {
			controls.gameObject.SetActive(v);
		}
	}

	/// <summary>
	/// Local input reads the button directly. Otherwise the flag set by the ClientClickedReady RPC
	/// is cleared as it is read, so each click is reported once.
	/// </summary>
	public bool GetClickedReady()
	{
		if (controls != null) {
			return controls.Ready.GetClicked();
		}
		bool clicked = clientClickedReady;
		clientClickedReady = false;
		return clicked;
	}

	public bool GetClickedFire()
	{
		if (controls != null) {
			return controls.Fire.GetClicked();
		}
		bool clicked = clientClickedFire;
		clientClickedFire = false;
		return clicked;
	}

	[RPC]
	private void Client_AllowToSendData(NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;
		// On a client, connection 0 is the server, so this drops RPCs from any other peer.
		if (info.sender != Network.connections [0])		
			return;			
		
		allowToSendData = true;		
	}

	[RPC]
	void SetMode(int vcmode, NetworkMessageInfo info)
	{		
		if (Network.isServer == true)
			return;		
		if (info.sender != Network.connections[0])		
			return;					

		VehicleControls.Mode mode = (VehicleControls.Mode)vcmode;		
		if (controls != null) {			
			controls.SetMode(mode);						
		}
		lastSetControlsMode = mode;
	}
	
	[RPC]
	void SetClientScoreText(string str, NetworkMessageInfo info)
	{
		if (Network.isServer == true)
			return;

		if(controls != null)
		{
			SetScoreText(str);
		}		
	}

	[RPC]
	void SetClientTeamScoreText(int teamid, string scoretext, byte[] teamcolor, NetworkMessageInfo info)
	{
		if (info.sender != Network.connections[0])		
			return;

		if (Network.isServer == false && controls != null) {
			SetTeamScoreText(teamid, scoretext,new Color32(teamcolor[0],teamcolor[1],teamcolor[2],255));			
		}	
	}

	[RPC]
	void SetReloadTime(float timetoreload, NetworkMessageInfo info)
	{
	}
	
	[RPC]
	void ClientClickedReady(NetworkMessageInfo info)
	{
		if (!Network.isServer)
			return;		
		// Only the client that owns this NetworkView may press Ready or Fire for it.
		if (info.sender != GetComponent<NetworkView>().owner)
			return;
		clientClickedReady = true;
	}
	
	[RPC]
	void ClientClickedFire(NetworkMessageInfo info)
	{
		if (!Network.isServer)
			return;		
		if (info.sender != GetComponent<NetworkView>().owner)
			return;
		clientClickedFire = true;
	}
	
	public void SetMode(VehicleControls.Mode mode)
	{	
		lastSetControlsMode = mode;
		if (controls != null) {			
			controls.SetMode(mode);			
		}
	}
	
	public VehicleControls.Mode GetMode()
	{
		if (controls != null) {
			return controls.GetMode();	
		}
		return lastSetControlsMode;
	}
	
	public void SetTimeLeftText(string tstring)
	{
		if (controls != null) {
			TextMesh tm = controls.TimeText;
			if(tm.text != tstring)
			{
				tm.text = tstring;
			}
		}
	}			

	public void SetReloadTime(float reloadtime)
	{		
		if (controls != null) {
						
			reloadTimeLeft = reloadtime;
			totalReloadTime = reloadtime;
		}		
		
	}

	[RPC]
	private void SetClientReloadTime(float reloadtime, NetworkMessageInfo info)
	{
		// Subtracts the message's travel time. For example, reloadtime 2 sent 0.1 s ago leaves 1.9
		// s.
		reloadTimeLeft = reloadtime - (float)(Network.time - info.timestamp);
		totalReloadTime = reloadtime;
	}

	public void SetTeamScoreText(int teamid, string scoretext, Color32 teamcolor)
	{		
		if (controls != null) {
			TextMesh tm = controls.TeamScoreText[teamid];
			tm.color = teamcolor;
			if(tm.text != scoretext)
			{
				tm.text = scoretext;
			}
		}		
	}
	
	public void SetScoreText(string str)
	{
		// Skips repeated strings before touching the TextMesh.
		if (lastSetScoreText == str)
			return;
		lastSetScoreText = str;

		if (controls != null) {
			TextMesh tm = controls.InfoText;
			if(tm.text != str)
			{
				tm.text = str;
			}
		}		
	}
		
	void Start()
	{
	}

	static private bool RandBool()
	{
		return Random.value > 0.5f;
	}

	public void SetDirectionControlAngle(float angle)
	{
		print ("Settings DirectionControlAngle " + angle);
		if (controls != null) {
			controls.DirectionControlAngle = angle;			
		}
	}

	public float GetDirectionControlAngle()
	{
		if (controls != null) {
			return controls.DirectionControlAngle;				
		}
		return directionControlAngle;
	}

	public bool IsLocal()
	{
		return controls != null;
	}

	void Update()
	{
		if (controls != null) {

			// An automated test client makes random input: Ready with a 5% chance per frame while
			// waiting, new random movement about three times per second, and Fire about once every
			// two seconds once reloaded.
			if(Singleton<GARTANEX_Client>.IsThereInstance() && Singleton<GARTANEX_Client>.Instance.AutomatedTestClient)
			{				
				if(GetMode()==VehicleControls.Mode.WaitReady && Random.value < 0.05f)
					GetComponent<NetworkView>().RPC("ClientClickedReady", RPCMode.Server);	
				if(Random.value < 3.0f*Time.deltaTime)
				{
					forwardTouched = RandBool();
					leftTouched = RandBool();
					rightTouched = RandBool();
					backTouched = RandBool();					
					
					directionControlAngle = Random.value*360;
				}
				
				if(reloadTimeLeft < 0 && Random.value < 0.5f*Time.deltaTime && allowToSendData)
					GetComponent<NetworkView>().RPC("ClientClickedFire", RPCMode.Server);
				
			}else {
				if (controls.GetMode () == VehicleControls.Mode.Play) {				
					forwardTouched = controls.Forward.IsTouched();
					leftTouched = controls.Left.IsTouched();
					rightTouched = controls.Right.IsTouched();
					backTouched = controls.Back.IsTouched();
				
					directionControlAngle = controls.DirectionControlAngle;
				}				
			
				// The clicks are only consumed here when the view exists and sending is allowed,
				// so earlier clicks stay pending in the button.
				if(GetComponent<NetworkView>() != null && allowToSendData)
				{				
					if (controls.Ready.GetClicked ()) {
						GetComponent<NetworkView>().RPC("ClientClickedReady", RPCMode.Server);
					}				
					if (controls.Fire.GetClicked ()) {
						GetComponent<NetworkView>().RPC("ClientClickedFire", RPCMode.Server);
					}
				}
			}


			// Set Timeleft
			if(TankFightOutput != null)
			{
				// Formats seconds as m:ss above a minute and as plain seconds below. For example,
				// 125 gives "2:05" and 7 gives "7".
				int time = TankFightOutput.GetGameTimeLeft();
				int min = time / 60;
				time = time % 60;
				string secs = "" + time;
				if(time < 10)
					secs = "0" + time;
				if(min > 0)
					SetTimeLeftText ("" + min + ":" + secs);
				else
					SetTimeLeftText ("" + time);
			}

			reloadTimeLeft -= Time.deltaTime;
			float readyF = 0;
			// Progress toward the next shot: 1.5 s left of 3 gives 0.5. It passes 1 once the
			// countdown goes negative. With no reload set it stays 0.
			if(totalReloadTime > 0)
			{
				readyF = 1.0f - (reloadTimeLeft /totalReloadTime);
			}
			
			controls.SetReadyToFire(readyF);			
		}
	}

	void OnDestroy()
	{
	}
	
	
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{ 

		// A client not yet allowed to send writes nothing. Reading always deserializes, and both
		// sides must keep the same field order.
		if (stream.isWriting == true  && allowToSendData == false)
						return;


		stream.Serialize (ref forwardTouched);
		stream.Serialize (ref directionControlAngle);				
		stream.Serialize (ref backTouched);
	}
}
