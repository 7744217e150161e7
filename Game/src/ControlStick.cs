/*
 * An on-screen virtual joystick. It places a background and a knob near a viewport anchor and
 * follows one finger that starts inside the control area. GetControlPos exposes the knob
 * deflection as a vector of length at most 1. Sizes are fractions of the visible view height, so
 * the stick scales with the camera's orthographic size.
 */
using UnityEngine;

public class ControlStick : MonoBehaviour
{
	
	
	public Vector2 ViewportPos;
	public float CenterBorderDist;
	public float Size;
	
	public float ControlSize;	
	
	public GameObject StickBackgroundPrefab;
	public GameObject StickPrefab;
	public Color StickColor;
	
	private GameObject stickBack;
	private GameObject stick;
	
	private int currentControlFingerID = -1;	
	private Vector2 startTouchPos;
	private Vector2 currentControlPos;
	
	private void Start()
	{
		stickBack = Instantiate(StickBackgroundPrefab);
		stickBack.transform.parent = transform;
		
		stick = Instantiate(StickPrefab);
		stick.transform.parent = transform;
		
		var spline = stick.GetComponent<RageSpline>();
		spline.fillColor1 = StickColor;
		spline.fillColor1.a = 0.5f;
		
		spline.fillColor2.a = 0.5f;
		spline.outlineColor1.a = 0.5f;
		
		// force update of circles
		spline.RefreshMesh(false, false, false);
	}
	
	
	private Vector3 GetStickCenter()
	{
		float borderDist = GetBorderDist();
		
		Vector3 pos =  Camera.main.ViewportToWorldPoint(ViewportPos);
		
		// An anchor coordinate of exactly 0 or 1 is pulled inward by the border distance; any
		// other value is used unchanged.
		for (int i=0;i<2;i++)
		{
			if(ViewportPos[i] == 0)
				pos[i] += borderDist;
			else if(ViewportPos[i] == 1.0f)
				pos[i] -= borderDist;
		}
		
		pos.z += 4.0f;
		
		return pos;
	}
	
	/// <summary>
	/// The result is in stick-size units, so a length of 1 is one stick size from the center.
	/// </summary>
	private Vector2 ToStickCoords(Vector2 sp)
	{
		Vector2 pos = (Vector2)Camera.main.ScreenToWorldPoint(sp);		
		pos -= (Vector2)GetStickCenter();
		pos /= GetStickSize();		
		return pos;
	}	
	
	private float GetBorderDist()
	{		
		return ASHelper.OrthoSize2ViewHeight(Camera.main.orthographicSize) * CenterBorderDist;
	}	
	
	private float GetStickSize()
	{
		return ASHelper.OrthoSize2ViewHeight(Camera.main.orthographicSize) * Size;	
	}
	
	
	private void UpdateTouches()
	{
		foreach(var touch in MyTouchState.touches)
		{
			TouchPhase phase = touch.phase;			
			Vector2 scpos = ToStickCoords(touch.position);
			
			
			if(phase == TouchPhase.Began)
			{									
				
				// A new touch takes control only within 1.3 control sizes of the center, and it
				// replaces any finger already being tracked.
				if(scpos.magnitude < ControlSize * 1.3f)
				{
					currentControlFingerID = touch.fingerId;
					startTouchPos = scpos;				
				}	
			}else if(currentControlFingerID == touch.fingerId)
			{
				
				if(phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
				{
					// Deflection is measured from where the finger first touched, stretched by 1 /
					// (1 - ControlSize), then clamped to length 1. With ControlSize 0.3, a move of
					// 0.35 gives 0.5 and a move of 0.7 gives full deflection.
					currentControlPos = scpos - startTouchPos;
					currentControlPos /= 1.0f - ControlSize;
					
					if(currentControlPos.magnitude > 1.0f)
						currentControlPos.Normalize();
					
				}else if(phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
				{
					currentControlFingerID = -1;
					currentControlPos = Vector2.zero;
				}
			}
		}
	}
	
	public bool IsTouched()
	{
		return currentControlFingerID != -1;
	}
	
	public Vector2 GetControlPos()
	{
		return currentControlPos;
	}
	
	private void Update()
	{
		
		if(Input.GetKeyUp(KeyCode.Escape))
		{			
			Application.Quit();		
		}
		
		
		
		UpdateTouches();
		
		Vector3 stickCenter = GetStickCenter();
		float stickSize = GetStickSize();
		float cSize = GetStickSize()/10.0f;
		
		stickBack.transform.position = stickCenter;
		stickBack.transform.localScale = new Vector3(cSize, cSize, cSize);
		
		stickCenter.z -= 1.0f;	
		
		// The knob sits 1 unit lower in z than the background. It travels at most (1 -
		// ControlSize) stick sizes, matching the stretch applied in UpdateTouches.
		stick.transform.position = stickCenter + (Vector3)(currentControlPos * stickSize * (1.0f - ControlSize));
		stick.transform.localScale = stickBack.transform.localScale * ControlSize;
		
	}
}
