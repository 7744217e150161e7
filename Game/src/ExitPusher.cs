/*
 * Turns a horizontally dragged pusher into an exit slider. A touch that starts within 15 units of
 * the pusher grabs it, and later events from that finger drag it along x within ±27. Releasing at
 * the far left end leaves the scene, and releasing anywhere else snaps it back to the right.
 */
using UnityEngine;

public class ExitPusher : MonoBehaviour 
{
	private const float MaxX 		= 27.0f;
	
	public GameObject Pusher; 
	/// <summary>
	/// Finger currently dragging the pusher; -1 means none.
	/// </summary>
	int fingerID;
	/// <summary>
	/// Grab point in the pusher's local space, kept for the whole drag.
	/// </summary>
	Vector2 localTouchPos;
	
	void Start() 
	{
		Reset();
	}
	
	void Reset()
	{
		Vector3 pos = Pusher.transform.localPosition;
		pos.x = MaxX;
		Pusher.transform.localPosition = pos;
		fingerID = -1;
	}
	
	void Update()
	{
		foreach(MyTouchState.MyTouch touch in MyTouchState.touches) 
		{
			if (touch.phase == TouchPhase.Began)
			{
				Vector2 touchPos = Pusher.transform.worldToLocalMatrix.MultiplyPoint(Camera.main.ScreenToWorldPoint(touch.position));
				if (touchPos.magnitude < 15.0f)
				{
					fingerID = touch.fingerId;
					localTouchPos = touchPos;
				}
			}
			else if (touch.fingerId == fingerID)
			{
				Vector2 currentLocalTouchPos = Pusher.transform.worldToLocalMatrix.MultiplyPoint(Camera.main.ScreenToWorldPoint(touch.position));
				Vector3 newPosition = Pusher.transform.localPosition;
				// Shifts by how far the finger has moved from the grab point in the pusher's local
				// frame, so the grabbed point stays under the finger; e.g. grabbed at 2 and now at
				// 5 moves the pusher 3 to the right.
				newPosition.x -= localTouchPos.x - currentLocalTouchPos.x;
				newPosition.x = Mathf.Clamp(newPosition.x, -MaxX, MaxX);
				
				Pusher.transform.localPosition = newPosition;
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					if (newPosition.x == -MaxX)
					{
						if (Application.loadedLevel == 0)
						    Application.Quit();

						// When leaving early is not allowed online, the setup scene opens with a
						// ranking-point warning.
						if ((GARTANEX_Client.IsThereInstance() && !(GARTANEX_Client.Instance.IsAllowedToExit())))
						{
							OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.ShowOnlineErrorMessage; 
							OnlineSetupControl.OnlineErrorMessage = "You left before the game was over! You will lose 1 Ranking Point!";
						}

						Application.LoadLevel("OnlineGameSetup");
					}
					else
					{
						Reset();
					}
				}
				
			}
		}
	}
}
