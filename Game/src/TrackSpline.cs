/*
 * Wraps a RageSpline to give world positions and normals along the track, and converts between
 * spline parameter and distance, where the integer part of a parameter counts laps. Start fills a
 * 30-entry table of cumulative chord lengths, which GetLengthFromParameter and
 * GetParameterFromLength interpolate in opposite directions. The last public methods find the
 * parameter nearest a point, either by a full scan or by stepping from a previous value.
 */
using UnityEngine;

public class TrackSpline : MonoBehaviour
{
	private RageSpline rspline;
	
	void Awake()
	{
		rspline = GetComponent<RageSpline>();
	}
	
	const int Precision = 30;
	private float[] parameterToLength;
	
	public Vector3 GetSplinePosition(float p)
	{
		return rspline.spline.GetPoint(p) + transform.position;
	}
	
	public Vector3 GetSplineNormal(float p)
	{
		return rspline.spline.GetNormal(p);
	}

	public void GetSplinePosition(float t, out Vector3 p, out Vector3 n)
	{
		p = rspline.spline.GetPoint(t);
		n = rspline.spline.GetNormal(t);
		p = p + transform.position;
	}
	// Use this for initialization
	void Start ()
	{
		// Deactivating stops Unity callbacks on this object, but the rest of this method still
		// runs and the other methods keep working when called.
		gameObject.SetActive(false);
	
		parameterToLength = new float[Precision];
		
		Vector3 ps = rspline.spline.GetPoint(0);
		
		parameterToLength[0] = 0;
		
		for (int i=1; i < Precision; i++)
		{
			// Entry i holds the chord length from parameter 0 to i/29, so the last entry is the
			// full lap length.
			float prog = ((float)(i) / (float)(Precision-1));
			
			Vector3 p = rspline.spline.GetPoint(prog);
			
			float secLen = (p - ps).magnitude;
			ps = p;
			
			parameterToLength[i] = secLen + parameterToLength[i-1];
		}
	}
	
	public float GetLengthFromParameter(float p)
	{
		//by number of rounds
		float totalLen = parameterToLength[Precision-1];
		float storedRounds = Mathf.Floor(p);
		float storedLength =  storedRounds * totalLen;
		p-= storedRounds;
		
		//to array indices
	
		float pp = p * (Precision-1);
		
		// Example: p = 2.5 gives 2 stored laps and pp = 14.5, which blends entries 14 and 15 half
		// and half.
		int v1 = Mathf.FloorToInt (pp);
		int v2 = Mathf.CeilToInt(pp);
		
		float l1 = parameterToLength[v1];
		float l2 = parameterToLength[v2];
		
		//in between
		float dist = l2-l1;
		
		if (dist < 0.01)
		{
			return storedLength + l1;
		}
		
		float div = pp - v1;
		
		float l = (div) * l2 +  (1.0f-div)*l1;
		
		return storedLength + l;
	}
	
	public float GetParameterFromLength(float l)
	{
		//find on which round we are
		
		float totalLen = parameterToLength[Precision-1];

		float storedRounds = Mathf.Floor(l/totalLen);
		l -= storedRounds*totalLen;

		//find way to parameter
		int s = 0;
		int e = Precision-1;
		// The binary search shrinks [s, e] to neighbouring entries around the remaining length.
		// For example, a length of 2.3 laps leaves storedRounds 2 and 0.3 of a lap to locate.
		while (e-s > 1)
		{
			int curr = (s + e)/2;
			if (parameterToLength[curr] < l)
			{
				s = curr;
			} else
				e = curr;
		}
		
		float l1 = parameterToLength[s];
		float l2 = parameterToLength[e];
		
		float dist = l2-l1;
		
		float t;
		
		if (dist < 0.01)
		{
			t = s / ((float)Precision - 1);
		} else
		{
		float pparam = s / ((float)Precision - 1);
		float nparam = e / ((float)Precision - 1);
		
		float div = (l-l1) / (l2-l1); 
		
		t =  div* nparam + pparam*(1.0f-div);
		
		}
		
		return storedRounds + t;
	}
	
	public float GetSplineParameterPrecise(Vector3 p)
	{
		float bestt = 0;
		float best = float.PositiveInfinity;
		// Scans 1001 samples 0.001 apart; p must be in the spline's local space, since the
		// compared points carry no transform offset.
		for (float t = 0.0f; t <= 1.0f; t += 0.001f)
		{
			float d = SquaredDist2(p, t);
			if (d < best)
			{
				best = d;
				bestt = t;
			}
		}
		return bestt;
	}
	
	 private Vector3 GetLocalPoint(float st) {
		return rspline.spline.GetPoint(st);
	}
	
	 private float SquaredDist2(Vector3 p, float t)
	{
		var d = GetLocalPoint(t);
		
		float dx = p.x - d.x;
		float dy = p.y - d.y;
		
		// Only x and y count; z is ignored.
		return dx * dx + dy * dy;
	}
	

	
	/// <summary>
	/// Walks from t0 in 0.001 steps toward whichever neighbour is closer, until the distance stops
	/// falling, so it finds a local nearest point. The result is not wrapped into 0..1.
	/// </summary>
	public float GetNextCloseSplineParameter(Vector3 p, float t0)
	{
		p -= transform.position;
		float step = 0.001f;
		float dist = SquaredDist2(p, t0);
		
		float nextParam = t0 + step;
		float nextDist = SquaredDist2(p, nextParam);
		
		float prevParam = t0 - step;
		float prevDist = SquaredDist2(p, prevParam);
		
		if (dist <= Mathf.Min(nextDist, prevDist))
		{
			return t0;
		}
		
		if (nextDist > prevDist)
		{
			step *= -1f; //i want to iterate backwards
			dist = prevDist;
			t0 = prevParam;
		} else
		{
			dist = nextDist; //i want to add the step forwards
			t0 = nextParam;
		}
		
		float newParam = t0 + step;
		float newDist = SquaredDist2(p, newParam);
		while (newDist < dist)
		{
			t0 = newParam;
			dist = newDist;
			newParam = t0 + step;
			newDist = SquaredDist2(p, newParam);
		}
				
		return t0;
	}
}
