/*
 * Turns touches inside one square on-screen field into an aim vector for a player. The aim runs
 * from where the controlling finger began to where it is now, in units of the field size. When
 * that finger lifts, the aim becomes the last push, which is sent to the server by RPC and can be
 * read once via GetLastPush. Mode drives the centre text and the state moves from waiting to
 * Waiting_Others on touch. A demo finger is shown while the player is idle, and taps on the invert
 * buttons flip the aim direction. The field also registers its viewport bounds with the camera, so
 * the camera zooms out instead of hiding objects behind it.
 */
using System;
using UnityEngine;
using System.Linq;

public class TouchField : MonoBehaviour
{

	public enum TextPosition
	{
		Top,
		Center,
		Bottom
	}

	private const float ShotAreaRadius = 0.38f;

	private GameObject background;

	public enum FieldMode
	{
		None,

		Waiting_Start,
		Waiting_Others,
		Playing,

		Waiting_Continue
	};

	private FieldMode Mode;

	public Soccer_InputSync InputSync;

	// Use this for initialization
	void Start ()
	{
		// The shot area starts hidden, and GetCurrentAim reports ball-shot mode only while it is
		// active.
		SoccerBallShotArea.SetActive(false);

		// Mode is forced to None first because SetMode ignores a request for the current mode.
		// This makes the later switch to Waiting_Start set its text.
		Mode=FieldMode.None;

		background = TouchFieldBack;

		background.transform.parent = transform;

		Vector3 pos;
		pos = background.transform.position;

		background.transform.position = pos;

		TouchCount=0;

		RageSpline rs = background.GetComponent<RageSpline>();

		// Alphas are saved so the colour blends below change only RGB. With blend 0.6, a FillColor
		// red of 1 over an existing red of 0 gives 0.6.
		float fillAlpha1 = rs.fillColor1.a;
		float fillAlpha2 = rs.fillColor2.a;
		float outlineAlpha = rs.outlineColor1.a;

		float blend = 0.8f;
		rs.outlineColor1 = OutlineColor * blend + rs.outlineColor1 * (1.0f - blend);

		blend = 0.6f;
		rs.fillColor1 = FillColor * blend + rs.fillColor1 * (1.0f - blend);

		rs.fillColor1.a = fillAlpha1;
		rs.fillColor2.a = fillAlpha2;
		rs.outlineColor1.a = outlineAlpha;

		rs.RefreshMesh(false, false, false);

		blend = 0.3f;
		float backAlpha = TouchFieldBackBack.fillColor1.a;
		TouchFieldBackBack.fillColor1 = OutlineColor * blend + TouchFieldBackBack.fillColor1 * (1.0f - blend);
		TouchFieldBackBack.fillColor1.a = backAlpha;

		TouchFieldBackBack.RefreshMesh(false, false, false);

		// Repeat folds the rotation into 0–180. Rotations within 5° of 90 or 270 use the side
		// invert button, and all others use the top one. For example, 270 folds to 90 and picks
		// the side button; 0 is 90 away and picks the top one.
		if( Mathf.Abs(Mathf.Repeat(ControlRotation, 180) - 90) < 5 )
		{
			InvertButtonTop.gameObject.SetActive(false);
			InvertButtonSide.gameObject.SetActive(true);
		}
		else
		{
			InvertButtonTop.gameObject.SetActive(true);
			InvertButtonSide.gameObject.SetActive(false);
		}

		InvertButtonTickTop.SetActive (invertControls);
		InvertButtonTickSide.SetActive (invertControls);

		SetMode (FieldMode.Waiting_Start);


		// for camera

		TwoPlayerFunCamera.Instance.AddCoveringBoundsFunc(GetCoveringBounds);
	}

	public Bounds GetCoveringBounds()
	{
		Bounds bounds = new Bounds();

		float fieldSize = GetFieldSize();
		Vector3 center = GetFieldCenter();
		
		// This is the full field size per axis; bounds span ±fieldSize around the centre, widened
		// by 10%.
		Vector3 sizevec = new Vector3(fieldSize, fieldSize, 0);

		// Corners are converted to viewport space, so the camera compares them with viewport
		// coordinates.
		Vector3 maxp = Camera.main.WorldToViewportPoint(center + sizevec*1.1f);
		Vector3 minp = Camera.main.WorldToViewportPoint(center-sizevec*1.1f);

		// z is forced to span −1 to +1, so the camera's test ray at viewport depth 0 lies inside
		// the box.
		maxp.z = -1;
		
		minp.z = +1;


		// Starting the box at maxp and encapsulating minp keeps it valid whichever corner maps
		// larger.
		bounds.center = maxp;
		bounds.Encapsulate (minp);




		return bounds;
	}


	private Vector3 GetFieldCenter ()
	{
		float borderDist = GetBorderCenterDist();

		Vector3 center = Camera.main.ViewportToWorldPoint(ViewportPos);

		for(int i=0; i<2; i++)
		{
			// Only an axis whose viewport coordinate is exactly 0 or 1 is pulled inward by the
			// border distance. Intermediate positions are used unchanged.
			if( ViewportPos[i] == 0 )
				center[i] += borderDist;
			else
				if( ViewportPos[i] == 1)
					center[i] -= borderDist;
		}



		center.z = -17.0f;

		return center;
	}

	public Transform GameBall;
	public Transform ControlBall;

	public UnityEngine.Vector2 ViewportPos;

	public float CenterBorderDist=0.0f;
	
	public float Size;
	public GameObject TouchFieldBack;

	public RageSpline TouchFieldBackBack;

	public Color OutlineColor;
	public Color FillColor;

	public GameObject DemoFinger;

	public float ControlRotation;

	public TextMesh CenterText;
	public TextMesh TopText;
	public TextMesh BottomText;

	public GameObject SoccerBallShotArea;
	
	private Vector2 startFingerDemoPos;
	private Vector2 endFingerDemoPos;
	private float startDemoTime;

	const float fingerDemoTime=1.4f;

	float noTouchTime=0;

	float lastTouchDuration;

	bool startTouchInsideBallShotArea;
	private bool GetInvertControls()
	{
		return(false);
	}

	// aim, startpos, currentpos, are in stick coords
	void StartFingerDemo()
	{
		startFingerDemoPos = new Vector2 (0, 0);

		float ang = UnityEngine.Random.Range(0,Mathf.PI*2);

		// The demo swipe runs from the field centre to a random point at radius 0.8 in stick
		// coords.
		endFingerDemoPos = 0.8f * new Vector2 (Mathf.Sin (ang), Mathf.Cos (ang) );

		startDemoTime = Time.realtimeSinceStartup;
	}

	void StopFingerDemo()
	{
		// MinValue makes the elapsed time huge. ShowFingerDemo then returns false, and the spacing
		// test in Update passes at once.
		startDemoTime = Single.MinValue;
	}

	public bool ShowFingerDemo()
	{
		if( Mode != FieldMode.Playing )
			return false;

		float t = Time.realtimeSinceStartup - startDemoTime;

		return( t>=0 && t <= fingerDemoTime);
	}

	public Vector2 GetFingerDemoPos()
	{
		float t = Time.realtimeSinceStartup - startDemoTime;

		// Progress reaches 1 after 0.9 s (1.4 − 0.5), so the finger rests at its end point for the
		// last 0.5 s of the 1.4 s demo.
		float progress = Mathf.Clamp01( t/(fingerDemoTime-0.5f));

		return startFingerDemoPos * (1.0f-progress) + endFingerDemoPos * progress;
	}

	Vector3 demoFingerToWorldCoords( Vector2 s )
	{
		Vector3 ret;

		ret = s * GetFieldSize();

		ret+= GetFieldCenter();

		ret.z = DemoFinger.transform.position.z;

		return ret;
	}

	/// <summary>
	/// Stick coords are the offset from the field centre in units of field size, so the field is
	/// the square where |x| and |y| are both below 1. With field size 2, a touch 1 right and 0.5
	/// above centre maps to (0.5, 0.25).
	/// </summary>
	Vector2 ToStickCoords( Vector2 sp)
	{
		Vector2 pos = Camera.main.ScreenToWorldPoint(sp);

		pos -= (Vector2) GetFieldCenter ();

		pos /= GetFieldSize();

		return pos;
	}

	public FieldMode GetMode()
	{
		return Mode;
	}

	public void SetMode( FieldMode m )
	{
		if( m == Mode )
			return;


		string ntext = string.Empty;

		// Each mode change restarts the idle timer that decides when the demo finger appears.
		noTouchTime=0;

		switch (m)
		{
		case FieldMode.Waiting_Start    : ntext="Touch area\nto start";break;
		case FieldMode.Playing	        : ntext=string.Empty;break;
		case FieldMode.Waiting_Others   : ntext="Waiting for\nother\nplayers";break;
		case FieldMode.Waiting_Continue : ntext="Touch area\nto continue";break;
		}

		Mode = m;

		CenterText.text = ntext;		
	}

	TextMesh GetTextMesh( TextPosition tp )
	{
		switch (tp)
		{
		case TextPosition.Top:    return TopText;
		case TextPosition.Center: return CenterText;
		case TextPosition.Bottom: return BottomText;
		}

		return null;
	}

	public void SetText( TextPosition tp, string text, bool v )
	{

		TextMesh tm = GetTextMesh(tp);

		if( tm.text != text )
			tm.text=text;

		tm.gameObject.SetActive(v);
	}

	float GetBorderCenterDist()
	{
		// Both the border distance and the field size are fractions of the view height at the
		// current orthographic size, so the field keeps its share of the screen as the camera
		// zooms.
		return ASHelper.OrthoSize2ViewHeight( Camera.main.orthographicSize ) * CenterBorderDist;
	}

	float GetFieldSize()
	{
		return ASHelper.OrthoSize2ViewHeight( Camera.main.orthographicSize ) * Size;
	}

	void ControlAreaTouched()
	{
		// Other modes are left unchanged by a touch.
		if( Mode == FieldMode.Waiting_Start || Mode == FieldMode.Waiting_Continue )
			SetMode(FieldMode.Waiting_Others);
	}

	public float GetLastTouchDuration()
	{
		return lastTouchDuration;
	}

	int lastfingerHitInvertBox;

	/// <summary>
	/// Returns fingerid when the ray hits an active invert button, otherwise −1. Comparing the
	/// result at touch start and touch end detects a tap on a button.
	/// </summary>
	int HitInvertBox( Vector3 sp, int fingerid )
	{
		Ray r = Camera.main.ScreenPointToRay (sp);
		RaycastHit res;

		if( InvertButtonTop.gameObject.activeInHierarchy)
		if( InvertButtonTop.Raycast(r, out res, 1000))
		{
			return fingerid;
		}

		if(InvertButtonSide.gameObject.activeInHierarchy)
		if( InvertButtonSide.Raycast(r, out res, 1000))
		{
			return fingerid;
		}

		return -1;
	}

	int currentControlFingerID=-1;

	public BoxCollider InvertButtonTop;
	public BoxCollider InvertButtonSide;

	public GameObject InvertButtonTickTop; 
	public GameObject InvertButtonTickSide;

	public int TouchCount;


	private Vector2 startTouchPos, currentControlPos, currentAim, lastPush;
	private bool outOfArea;


	

	public bool invertControls;


	void UpdateTouches()
	{
		foreach (MyTouchState.MyTouch touch in MyTouchState.touches)
		{
			TouchPhase tph = touch.phase;
			
			Vector2 stickPos;
			
			stickPos = ToStickCoords( touch.position);

			if( tph == TouchPhase.Began)
			{

				// Recorded for every starting touch, so each new touch overwrites the previous
				// result.
				lastfingerHitInvertBox = HitInvertBox(touch.position, touch.fingerId);
				// A touch starting inside the field takes over control even if another finger
				// already held it.
				if (Mathf.Max (Mathf.Abs (stickPos.x), Mathf.Abs (stickPos.y)) < 1)
				{
					currentControlFingerID = touch.fingerId;
					
					
					startTouchPos = stickPos;

					// Ball-shot mode depends on whether the touch started within radius 0.38 of
					// the centre, in stick coords.
					startTouchInsideBallShotArea = startTouchPos.magnitude < ShotAreaRadius;
					
					currentControlPos = stickPos;
					currentAim = Vector3.zero;


					TouchCount++;
					
					lastTouchDuration = 0;
					
					ControlAreaTouched();
				}
			}
			else if(currentControlFingerID == touch.fingerId)
			{
				if (tph == TouchPhase.Moved || tph == TouchPhase.Stationary) 
				{
					currentControlPos = stickPos;
					
					currentControlPos.x = Mathf.Clamp( currentControlPos.x, -1, 1 );
					currentControlPos.y = Mathf.Clamp( currentControlPos.y, -1, 1 );
					
					// Outside Playing the start point follows the finger, so the aim stays zero
					// until play begins.
					if( Mode != FieldMode.Playing)
						startTouchPos = currentControlPos;
					
					// Adds frame time for each Moved or Stationary event of the controlling
					// finger.
					lastTouchDuration+= Time.deltaTime;
					
					currentAim = currentControlPos - startTouchPos;
					
					if( invertControls )
						currentAim*=-1;
					
					ControlAreaTouched();
					
					
					
					// Tested on the unclamped position, so outOfArea turns true as soon as the
					// finger leaves the square.
					if (Mathf.Max (Mathf.Abs (stickPos.x), Mathf.Abs (stickPos.y)) < 1)
					{
						outOfArea = false;
					}
					else 
					{
						outOfArea = true;
					}
					
				} 
				else if ( tph == TouchPhase.Ended || tph == TouchPhase.Canceled ) 
				{
					lastPush = currentAim;
					
					if( InputSync != null && InputSync.GetComponent<NetworkView>() != null)
					{
						Transform tx = InputSync.GetOutputSync().transform;
						// The push is rotated into the local frame of the output sync's transform
						// before it is sent.
						Vector3 lp = Quaternion.Inverse( tx.rotation ) * new Vector3 (lastPush.x, lastPush.y) ;
						
						// The RPC goes out only when InputSync allows it, but lastPush is kept
						// locally either way for GetLastPush.
						if( InputSync.IsAllowedToSendData())
							InputSync.GetComponent<NetworkView>().RPC("Server_TouchFieldUntouched", RPCMode.Server, lp, startTouchInsideBallShotArea);
					}
					
					currentAim = Vector3.zero;		
					currentControlFingerID = -1;
				}
			}
			
			// move rc code here because it must be evaluated also if it was not the fingerid who hit it
			if (tph == TouchPhase.Ended || tph == TouchPhase.Canceled ) 
			{
				// HitInvertBox returns the finger id on a hit. The ids therefore match only when
				// this ending finger is over a button and was also the last one to start over a
				// button.
				if( lastfingerHitInvertBox != -1 )
					if( lastfingerHitInvertBox == HitInvertBox(touch.position, touch.fingerId) )
				{
					invertControls=!invertControls;

										
					InvertButtonTickTop.SetActive( invertControls );
					InvertButtonTickSide.SetActive( invertControls );
				}
				
			}
		}
	}

	public bool IsTouched()
	{
		return currentControlFingerID != -1;
	}

	public Vector2 GetCurrentAim(out bool isInBallShotMode)
	{
		// Ball-shot mode needs three things: a start inside the shot area, a finger still down and
		// an active shot area.
		isInBallShotMode = startTouchInsideBallShotArea && IsTouched() && SoccerBallShotArea.gameObject.activeSelf;

		return currentAim;
	}


	public Vector2 GetLastPush( out bool startTouchInsideBallShot )
	{
		Vector3 res = lastPush;
		
		startTouchInsideBallShot = startTouchInsideBallShotArea;

		// This is a consuming read: the push is cleared so each release is returned once, while
		// the start flag keeps its value.
		lastPush = Vector3.zero;

		return res;
	}

	public bool OutOfArea()
	{
		return outOfArea;
	}

	// Update is called once per frame
	void Update ()
	{
		UpdateTouches();

		// for shadow
		
		if( GameBall != null && ControlBall != null)
		{
			ControlBall.rotation = GameBall.rotation;
		}

		if (Mode == FieldMode.Playing)
		{
			if (IsTouched() == false)
			{
				noTouchTime += Time.deltaTime;

				// The idle delay is 3 s, or 10 s once the player has started three or more
				// touches.
				float del = TouchCount >= 3 ? 10.0f : 3.0f;

				// While idle, demos start at least 4.2 s apart (1.4 + 2.8).
				if (noTouchTime > del && Time.realtimeSinceStartup - startDemoTime > fingerDemoTime + 2.8f)
				{
					StartFingerDemo();
				}
			}
			else
			{
				StopFingerDemo ();

				noTouchTime = 0;
			}


		}
		
		
		
		
		if( Mode == FieldMode.Waiting_Start )
		{
			// In Waiting_Start the finger is shown but not moved by this method.
			DemoFinger.SetActive( true );
		}
		else
		if( ShowFingerDemo() )
		{
			DemoFinger.SetActive(true);

			DemoFinger.transform.position =   demoFingerToWorldCoords( GetFingerDemoPos() );
		}
		else
		{
			DemoFinger.SetActive( false );
		}




		Vector3 ctrcenter = GetFieldCenter();

		// The background follows the field centre and size each frame, shrunk to 95% on x and y.
		float backgroundScale = GetFieldSize()/10;

		background.transform.position = ctrcenter;
		background.transform.localScale = new UnityEngine.Vector3(backgroundScale*0.95f, backgroundScale*0.95f, backgroundScale);

		// Quaternion.EulerAngles takes radians, hence the Deg2Rad conversion.
		background.transform.localRotation = Quaternion.EulerAngles(0,0,ControlRotation * Mathf.Deg2Rad);
	}
}
