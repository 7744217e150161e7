/*
 * Carries one player's soccer touch input between a client and the server. On the client,
 * TouchField controls supply the aim, touch state and shot mode, which are serialized after the
 * host grants permission. On the server, controls is null, so each getter falls back to fields
 * filled from the stream or from Server_TouchFieldUntouched. Host RPCs set text, mode, shot-area
 * visibility and controller deactivation on the client's controls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Soccer_InputSync : MonoBehaviour
{
	private Soccer_OutputSync gameOutput;
	private TouchField controls;
	/// <summary>
	/// Starts in Waiting_Start. It is the fallback returned by GetMode and the value SetMode
	/// compares against to skip repeats.
	/// </summary>
	private TouchField.FieldMode currentControlMode = TouchField.FieldMode.Waiting_Start;
	private Vector3 currentAim;
	private bool isTouched;
	private bool isInBallShotMode;	
	
	private Vector3 lastPush;
	private bool insideBallShotArea;
	private double lastUntouchedTimestamp = -1000;
	
	private bool allowToSendData;
	
	private bool lastShowBallShotArea;
	
	/// <summary>
	/// Last text per screen position, kept only when there are no controls, so identical repeats
	/// return early.
	/// </summary>
	private Dictionary<TouchField.TextPosition, String> lastSetTextRPC = new Dictionary<TouchField.TextPosition, string>();

	/// <summary>
	/// Builds a "ClientInput" object parented to the output sync when one is given. It gets a
	/// NetworkView only for an assigned id, observing this component reliably with delta
	/// compression or unreliably, and links the controls back to it when they exist.
	/// </summary>
	static public Soccer_InputSync Create (NetworkViewID nvid, bool reliable, TouchField controls, Soccer_OutputSync output)
	{
		GameObject go = new GameObject ("ClientInput");
		Soccer_InputSync result = go.AddComponent<Soccer_InputSync> ();
		result.gameOutput = output;
		
		if (result.gameOutput != null) {
			result.transform.parent = result.gameOutput.transform;
		}
		
		if (nvid != NetworkViewID.unassigned) {
			go.AddComponent<NetworkView> ();
			go.GetComponent<NetworkView> ().viewID = nvid;
			go.GetComponent<NetworkView> ().stateSynchronization = reliable ? NetworkStateSynchronization.ReliableDeltaCompressed : NetworkStateSynchronization.Unreliable;
			go.GetComponent<NetworkView> ().observed = result;
		}
		
		if (controls != null) {
			controls.InputSync = result;
		}
		
		result.controls = controls;
		return result;
	}
	
	public Soccer_OutputSync GetOutputSync ()
	{
		return gameOutput;
	}
	
	public bool IsClientConnected ()
	{
		// True only when a GARTANEX_LocalGame singleton exists.
		if(Singleton<GARTANEX_LocalGame>.IsThereInstance()){
			return true;
		}
		return false;
	}

	
	public void Server_SetText (TouchField.TextPosition tp, string text, bool v)
	{
		if (controls != null) {
			controls.SetText (tp, text, v);
		} else {
			if(lastSetTextRPC.ContainsKey(tp) && lastSetTextRPC[tp]==text){
				return;
			}
			lastSetTextRPC[tp] = text;
		}
	}

	[RPC]	
	void Client_AllowToSendData(NetworkMessageInfo info){
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}
		// Until this arrives, OnSerializeNetworkView writes nothing and the test-client untouch
		// RPC is not sent.
		allowToSendData = true;
	}
	
	public bool IsAllowedToSendData(){
		return allowToSendData;
	}

	[RPC]
	void Client_SetText (int textposition, string text, bool v, NetworkMessageInfo info)
	{
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}
		

		// Uses controls without a null check, so this needs a client instance made with controls.
		controls.SetText ((TouchField.TextPosition)textposition, text, v);
	}

	
	public TouchField.FieldMode GetMode ()
	{
		if (controls != null) {
			return controls.GetMode ();			
		}
		return currentControlMode;
	}
	
	public void Deactivate ()
	{
		if(controls != null){
			controls.gameObject.SetActive(false);
		}
	}
	
	public void SetMode (TouchField.FieldMode mode)
	{
		// Repeated modes are ignored, which avoids resetting the controls to the mode they already
		// show.
		if (currentControlMode == mode) {
			return;
		}

		currentControlMode = mode;
		if (controls != null) {
			controls.SetMode (mode);
		} 
							
	}
	
	
	public void ShowBallShotArea (bool v)
	{
		if (controls != null) {
			controls.SoccerBallShotArea.SetActive (v);
		} else if (Network.isServer) {
			if (lastShowBallShotArea != v) {
				lastShowBallShotArea = v;
			}
		}
	}
	
	[RPC]
	void Client_ShowBallShotArea (bool v, NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}

		if (controls != null) {
			ShowBallShotArea (v);
		}
	}
	
	
	[RPC]
	void Server_TouchFieldUntouched (Vector3 lastpush, bool insideballshotarea, NetworkMessageInfo info)
	{
		// Accepted only on the server and only from the client that owns this input view.
		if (!Network.isServer) {
			return;
		}
		
		if (info.sender != GetComponent<NetworkView> ().owner) {
			return;
		}
		
		// Rotates the push from the client's control frame into the frame of the game output's
		// rotation.
		lastpush = gameOutput.transform.rotation * lastpush;
		
		
		// In either waiting mode, the release only advances to Waiting_Others and the push is
		// discarded.
		if (currentControlMode == TouchField.FieldMode.Waiting_Start || currentControlMode == TouchField.FieldMode.Waiting_Continue) {
			currentControlMode = TouchField.FieldMode.Waiting_Others;
		} else {
			lastPush = lastpush;
			insideBallShotArea = insideballshotarea;
		}
		
		lastUntouchedTimestamp = info.timestamp;
	}
	
	[RPC]
	void Client_SetMode (int mode, NetworkMessageInfo info)
	{
		
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}
		
		TouchField.FieldMode fm = (TouchField.FieldMode)mode;
		
		if (controls != null) {
			controls.SetMode (fm);	
		}
		// Kept in step with the controls so GetMode's fallback and SetMode's repeat check see the
		// host's mode.
		currentControlMode = fm;
					
	}	
	
	[RPC]
	void Client_DeactivateController (NetworkMessageInfo info)
	{		
		if (Network.isServer) {
			return;
		}
		
		//only accept messages from the host
		if (info.sender != Network.connections [0]) {						
			return;		
		}	
		if(controls != null){
			controls.gameObject.SetActive(false);
		}
	}
	
	public Vector2 GetCurrentAim (out bool isshotmode)
	{
		if (controls != null) {
			return controls.GetCurrentAim (out isshotmode);
		}
		isshotmode = isInBallShotMode;

		return currentAim;
		
	}
	
	public bool IsTouched ()
	{
		if (controls != null) {
			return controls.IsTouched ();
		}
		return isTouched;
	}
	
	public float GetLastTouchDuration ()
	{
		if (controls != null) {
			return controls.GetLastTouchDuration ();
		}
		// With no controls, a fixed duration of 10 is reported.
		return 10;
	}
	
	public Vector2 GetLastPush (out bool insideShotArea)
	{
		
		if (controls != null) {
			return controls.GetLastPush (out insideShotArea);
		}
		
		// Server side reads the stored push once: it is reset to zero after being returned, so a
		// second call before the next release gives zero.
		insideShotArea = insideBallShotArea;
		Vector2 result = lastPush;
		lastPush = Vector3.zero;
		return result;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{

		
		//workaround for bug in iOS 6
		if (controls != null && Singleton<GARTANEX_Client>.IsThereInstance() && Singleton<GARTANEX_Client>.Instance.AutomatedTestClient) {
			
			// On an automated test client, about 5% of frames send a release with the current aim
			// and a random shot-area flag, once sending is allowed.
			if (UnityEngine.Random.value > 0.95f) {
				bool v = UnityEngine.Random.value > 0.4f;
				
				if (allowToSendData) {
					
					GetComponent<NetworkView> ().RPC ("Server_TouchFieldUntouched", RPCMode.Server, currentAim, v);
					
				}
			}
		}
	}
	
	void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info)
	{
		// Aim components go over the wire as shorts in steps of 1/20; for example, x = 0.73
		// becomes round(14.6) = 15 and reads back as 0.75.
		float mul = 20f;		
		short aimX = 0;
		short aimY = 0;
		
		if (stream.isWriting) {
			// Returning before any Serialize call means no input state is written until the host
			// allows it.
			if(!allowToSendData){
				return;
			}
			//workaround for bug in iOS 6
			if (Singleton<GARTANEX_Client>.IsThereInstance() && Singleton<GARTANEX_Client>.Instance.AutomatedTestClient) {
				// Automated test clients replace the real input with random values on about 20% of
				// writes.
				if (UnityEngine.Random.value > 0.8f) {
					currentAim = new Vector3 (-1 + 2 * UnityEngine.Random.value, -1 + 2 * UnityEngine.Random.value, 0);
					isTouched = UnityEngine.Random.value > 0.3f;
					isInBallShotMode = UnityEngine.Random.value > 0.3f;
				}
			} else {
				if (controls != null) {
					currentAim = controls.GetCurrentAim (out isInBallShotMode);
					// Converts the aim into the game output's unrotated frame; the reader applies
					// the rotation again after decoding.
					currentAim = Quaternion.Inverse (gameOutput.transform.rotation) * currentAim;
					isTouched = controls.IsTouched ();
				}
			}
			aimX = (short)Mathf.RoundToInt (currentAim.x * mul);
			aimY = (short)Mathf.RoundToInt (currentAim.y * mul);
		}
		
		stream.Serialize (ref aimX);
		stream.Serialize (ref aimY);
		
		stream.Serialize (ref isTouched);
		stream.Serialize (ref isInBallShotMode);
		if (stream.isReading) {
			currentAim.x = aimX / mul;
			currentAim.y = aimY / mul;
			currentAim = gameOutput.transform.rotation * currentAim;			
		}
		

	}
	
	void OnDestroy ()
	{
	}
}
