using UnityEngine;

// The race twin of TankFight_InputSync: carries one player's steering between client and host. On
// the client that owns the touch controls, controls is set; on the host it is null and the fields
// are filled by RPCs and serialization. Cars always accelerate, so only the steering crosses.
public class RaceGame_InputSync : MonoBehaviour
{
	VehicleControls controls;

	public bool leftTouched = false;
	public bool rightTouched = false;
	[HideInInspector]
	public RaceGame_OutputSync RaceGameOutput;

	private bool clientClickedReady = false;

	float directionControlAngle = 0;

	bool allowToSendData = false;

	bool infoTextShown = false;
	bool infoTextBlink = false;
	float infoTextSize = 0;

	VehicleControls.Mode lastSetControlsMode = VehicleControls.Mode.None;

	public static RaceGame_InputSync Create(NetworkViewID nvid, bool reliable, VehicleControls controls, RaceGame _game)
	{
		GameObject go = new GameObject("ClientInput");
		RaceGame_InputSync cinput = go.AddComponent<RaceGame_InputSync>();
		if (_game != null)
		{
			go.transform.parent = _game.transform;
		}

		// Without a view ID the object is a purely local input holder.
		if (nvid != NetworkViewID.unassigned)
		{
			go.AddComponent<NetworkView>();
			go.GetComponent<NetworkView>().viewID = nvid;
			go.GetComponent<NetworkView>().stateSynchronization = reliable ? NetworkStateSynchronization.ReliableDeltaCompressed : NetworkStateSynchronization.Unreliable;
			go.GetComponent<NetworkView>().observed = cinput;
		}
		cinput.controls = controls;

		return cinput;
	}

	// On the host the flag is one-shot: reading it clears it.
	public bool GetClickedReady()
	{
		if (controls != null)
		{
			return controls.Ready.GetClicked();
		}
		bool clicked = clientClickedReady;
		clientClickedReady = false;
		return clicked;
	}

	[RPC]
	private void Client_AllowToSendData(NetworkMessageInfo info)
	{
		if (Network.isServer)
			return;
		if (info.sender != Network.connections[0])
			return;

		allowToSendData = true;
	}

	[RPC]
	void SetMode(int vcmode, NetworkMessageInfo info)
	{
		if (Network.isServer)
			return;
		if (info.sender != Network.connections[0])
			return;

		SetMode((VehicleControls.Mode)vcmode);
	}

	[RPC]
	void SetClientInfoText(string text, bool show, bool blink, Vector3 color, float sizemul, NetworkMessageInfo info)
	{
		if (Network.isServer)
			return;
		if (info.sender != Network.connections[0])
			return;

		SetInfoText(text, show, blink, NetworkUtils.ToColor(color), sizemul);
	}

	[RPC]
	void ClientClickedReady(NetworkMessageInfo info)
	{
		if (!Network.isServer)
			return;
		// Only the owner of this view may press ready for it.
		if (info.sender != GetComponent<NetworkView>().owner)
			return;
		clientClickedReady = true;
	}

	public void SetMode(VehicleControls.Mode mode)
	{
		lastSetControlsMode = mode;
		if (controls != null)
		{
			controls.SetMode(mode);
		}
	}

	public VehicleControls.Mode GetMode()
	{
		if (controls != null)
		{
			return controls.GetMode();
		}
		return lastSetControlsMode;
	}

	// sizemul scales the text's size from the prefab, e.g. 1.5 for "Wrong Way!".
	public void SetInfoText(string text, bool show, bool blink, Color color, float sizemul)
	{
		if (controls == null)
			return;

		TextMesh tm = controls.InfoText;
		if (infoTextSize == 0)
		{
			infoTextSize = tm.characterSize;
		}
		if (tm.text != text)
		{
			tm.text = text;
		}
		tm.color = color;
		tm.characterSize = infoTextSize * sizemul;
		infoTextShown = show;
		infoTextBlink = blink;
	}

	public void SetDirectionControlAngle(float angle)
	{
		if (controls != null)
		{
			controls.DirectionControlAngle = angle;
		}
	}

	public float GetDirectionControlAngle()
	{
		if (controls != null)
		{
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
		if (controls == null)
			return;

		// Automated test clients press ready at random and pick a new heading about three times a
		// second.
		if (Singleton<GARTANEX_Client>.IsThereInstance() && Singleton<GARTANEX_Client>.Instance.AutomatedTestClient)
		{
			if (GetMode() == VehicleControls.Mode.WaitReady && Random.value < 0.05f)
				GetComponent<NetworkView>().RPC("ClientClickedReady", RPCMode.Server);
			if (Random.value < 3.0f * Time.deltaTime)
				directionControlAngle = Random.value * 360;
		}
		else
		{
			if (controls.GetMode() == VehicleControls.Mode.Play)
			{
				leftTouched = controls.Left.IsTouched();
				rightTouched = controls.Right.IsTouched();
				directionControlAngle = controls.DirectionControlAngle;
			}

			// Clicks are dropped, not queued, until the host has allowed sending.
			if (GetComponent<NetworkView>() != null && allowToSendData && controls.Ready.GetClicked())
			{
				GetComponent<NetworkView>().RPC("ClientClickedReady", RPCMode.Server);
			}
		}

		// A blinking text is shown for the first half of every second.
		controls.InfoText.gameObject.SetActive(infoTextShown && (!infoTextBlink || Mathf.Repeat(Time.time, 1.0f) < 0.5f));
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		// A writer sends nothing until allowed. Read and write order must match on both ends.
		if (stream.isWriting && !allowToSendData)
			return;

		stream.Serialize(ref directionControlAngle);
	}
}
