/*
 * Keeps a set of registered transforms on screen with one orthographic camera. Each Update fits
 * the active objects into bounds with an extra border, turns the result into the orthographic size
 * that fits both width and height, and never goes below MinOrthoSize. Each registered
 * covering-bounds function, such as a touch field, is then checked. If an object lies behind a
 * covering area as seen from the view centre, the camera zooms out further. Position and size move
 * toward their targets by a per-frame weight derived from the frame time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;



public class TwoPlayerFunCamera : Singleton<TwoPlayerFunCamera> {

	public float MinOrthoSize = 50.0f;

	private Vector3 lastCamCenter;
	private float lastOrthoGraphicSize;

	private Vector3 newCamCenter;
	private float newOrthoGraphicSize;

	public Vector2 ExtraBorderDist=new Vector2(0.1f, 0.1f);

	public List<Transform> VisibleObjects;

	private HashSet<Transform> VisibleObjectsSet;

	private Bounds screenBounding = new Bounds(Vector3.one * 0.5f, Vector3.one);



	/// <summary>
	/// Each registered function is called every Update and must return bounds in viewport
	/// coordinates whose z range contains 0.
	/// </summary>
	public void AddCoveringBoundsFunc( GetCoveringBounds getCoveringBoundsFunc)
	{
		coveredAreas.Add (getCoveringBoundsFunc);	
	}

	void Start()
	{
		VisibleObjectsSet = new HashSet<Transform> ();
		foreach (Transform t in VisibleObjects)
		{
			AddVisibleObject(t);
		}


		{





			{


				newOrthoGraphicSize = GetComponent<Camera>().orthographicSize;
				newCamCenter = transform.position;
				
				lastOrthoGraphicSize = GetComponent<Camera>().orthographicSize;
				lastCamCenter = transform.position;
			}

		}
	}



	private List<GetCoveringBounds> coveredAreas=new List<GetCoveringBounds>();

	
	private Vector2 maxHorizontalArea=new Vector2(0f,1f);
	private Vector2 maxVerticalArea=new Vector2(0f,1f);


	public delegate Bounds GetCoveringBounds();



public void AddVisibleObject( Transform t )
	{
		// The set is created lazily, so AddVisibleObject works even when called before Start.
		if( VisibleObjectsSet == null)
			VisibleObjectsSet = new HashSet<Transform>();

		VisibleObjectsSet.Add (t);
	}

	public void RemoveVisibleObject( Transform t )
	{
		VisibleObjectsSet.Remove (t);
	}

	private bool HasVisibleObjects()
	{
		if( VisibleObjectsSet == null)
			return false;

		foreach( Transform t in VisibleObjectsSet)
		{
			if(!t.gameObject.activeSelf)
				continue;

			return true;
		}

		return false;
	}

	public Bounds GetVisibleObjectBounds()
	{

		// With no usable object the result stays a zero-size box at the origin, so MinOrthoSize
		// decides the zoom.
		Bounds b = new Bounds (Vector3.zero, Vector3.zero);

		bool first = true;

		foreach( Transform t in VisibleObjectsSet)
			{
			if(!t.gameObject.activeSelf)
				continue;

			Vector3 opos = t.position;

			// Objects farther than 5000 units from the origin are left out of the bounds.
			if( opos.magnitude > 5000)
			{
				continue;
			}

			if( first)
			{
				b.center = t.position;
				first=false;
			}
			else
			{
				b.Encapsulate(t.position);
			}
		}

		// "make bigger"

		Vector3 s = b.size;

		// Dividing by 1 − border leaves that fraction free. A border of 0.1 turns width 90 into
		// 100, so the objects fill 90%. The border must stay below 1.
		s.x *= 1.0f / (1.0f - ExtraBorderDist.x);
		s.y *= 1.0f / (1.0f - ExtraBorderDist.y);

		b.size=s;


		return b;
	}

	void Update()
	{
		Bounds visb = GetVisibleObjectBounds ();

		float[] orthoGraphicSize = new float[3]{
			ASHelper.ViewWidth2OrthoSize(visb.size.x),
			ASHelper.ViewHeight2OrthoSize(visb.size.y),
			MinOrthoSize
		};



		// The target size is the largest of fit-width, fit-height and MinOrthoSize.
		float newgoalOrthoGraphicSize = Mathf.Max( orthoGraphicSize );

		float newWidth = ASHelper.OrthoSize2ViewWidth( newgoalOrthoGraphicSize );
		float newHeight = ASHelper.OrthoSize2ViewHeight( newgoalOrthoGraphicSize );

		Vector3 newCamPos = visb.center;

		newCamPos.z = -100;



		Ray ray = new Ray ();
		ray.origin = new Vector3 (0.5f, 0.5f, 0);
		
		float factor = 1.0f;
		
		// coveringcheck

		foreach (GetCoveringBounds coveringBoundsFunc in coveredAreas)
		{

			Bounds bounds = coveringBoundsFunc.Invoke();

			// grow because we need to care for shadow
			Vector3 bss = bounds.size;

			bss.x += 0.05f;
			bss.y += 0.08f;

			bounds.size= bss;

			
			foreach (Transform t in VisibleObjectsSet)
			{
				// skip disabled objects

				if(!t.gameObject.activeSelf)
					continue;

				if( !visb.Contains(t.position)) // we shall do no worry - and continue with the outer loop here
					continue;

				Vector3 tvec = t.position - newCamPos;

				// Dividing by the view size turns the offset into viewport fractions, matching the
				// covering bounds and the ray origin at the viewport centre.
				tvec.x /= newWidth;
				tvec.y /= newHeight;
				tvec.z = 0;

				float dist = tvec.magnitude;

				// too near, skip

				if(dist <= 0.1)
					continue;

				// Ray normalizes the direction, so hitDist and dist share units. If an object is
				// 0.4 out and the field is hit at 0.3, factor becomes 1.33 and the size grows a
				// third, bringing the object back to 0.3.
				ray.direction = tvec;

				float hitDist=0;

				// If a touch field lies between the view centre and an object, zoom out by dist/hitDist
				// so the object clears it.
				if( bounds.IntersectRay(ray, out hitDist) )
					if( hitDist < dist)
					{
						// cheap calc
						factor = Mathf.Max( factor, dist/(hitDist) );
					}
				
				}
			}

		
		float zoomSpeed = 1.0f;

		// The blend weight is 0.98^(1/deltaTime). At 60 fps this is about 0.30 of the way to the
		// target per frame; at 30 fps it is about 0.55.
		if (Time.deltaTime > 0)
			zoomSpeed = Mathf.Pow( 0.98f, 1.0f/Time.deltaTime );

		// we do multiply with second factor because we want a zoom effect! make thinking 
		transform.position = newCamPos * zoomSpeed + transform.position * (1-zoomSpeed);
		// The covering factor scales only the size; the position still heads to the centre of the
		// visible objects.
		GetComponent<Camera>().orthographicSize = newgoalOrthoGraphicSize * ( factor ) * zoomSpeed + (1-zoomSpeed)*GetComponent<Camera>().orthographicSize ;

	}



}
