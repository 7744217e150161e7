/// <summary>
/// Fits every active world transform into the union of one or more screen-space boxes by working
/// out a camera center and scale. With several boxes, the scale is shrunk for each object that
/// lands outside all of them.
/// </summary>
public class CameraFitter
{
	System.Collections.Generic.HashSet<UnityEngine.Transform> WorldObjects;
	UnityEngine.Bounds[] ScreenBounds;
	UnityEngine.BoxCollider[] ScreenColliders;
	UnityEngine.Bounds ScreenBound;
	public CameraFitter (
		UnityEngine.Bounds[] sbounds ,
		System.Collections.Generic.HashSet<UnityEngine.Transform> wobjects
	)
	{
		WorldObjects = wobjects;
		ScreenBounds = sbounds;

		// Starts as a point at the first box's center so Encapsulate does not pull in the origin;
		// an empty array throws here.
		ScreenBound = new UnityEngine.Bounds(sbounds[0].center,UnityEngine.Vector3.zero);

		ScreenColliders = new UnityEngine.BoxCollider[sbounds.Length];
		for(int i=0;i<sbounds.Length;i++)
		{
			var sz = sbounds[i].extents;
			// Bounds is a struct, so this writes the stored array element itself; the huge z
			// extent makes later Contains checks ignore depth.
			sz.z = 100000;
			sbounds[i].extents = sz;
			ScreenBound.Encapsulate(sbounds[i]);
		}
	}
	UnityEngine.Vector2 WorldToScreen(UnityEngine.Vector3 p)
	{
		return (p-currentCamPos)*currentScale;
	}
	void PointToBounds (UnityEngine.Vector3 p,ref UnityEngine.Bounds b)
	{
	}
	UnityEngine.Bounds WorldBounding ()
	{
		var bound = new UnityEngine.Bounds();
		// Seeds the center at the first active object so the origin is not included; with none
		// active, a zero-size box at the origin results.
		foreach(var t in WorldObjects)
		{
			if(!t.gameObject.activeSelf)
				continue;
			bound.center = t.transform.position;
			break;
		}
		foreach(var t in WorldObjects)
		{
			if(!t.gameObject.activeSelf)
				continue;
			bound.Encapsulate(t.position);
		}
		return bound;
	}

	UnityEngine.Bounds b;

	UnityEngine.Vector3 currentCamPos;
	float currentScale;

	static float MyDiv (float divident,float divisor)
	{
		// Gives infinity rather than a huge quotient, e.g. 10 over 0, so that axis never wins the
		// minimum.
		if(divisor*10000000<divident)
			return float.PositiveInfinity;
		return divident / divisor;
	}

	public void GetRecommendedCamPos (ref UnityEngine.Vector3 pos,ref float scale)
	{
		UnityEngine.Bounds wbound = WorldBounding();

		{
			float[] sc = new float[2];
			for(int i=0;i<2;i++)
				sc[i] = MyDiv(
					ScreenBound.size[i],
					wbound.size[i]
				);
			float scale_min=0;
			// The smaller ratio fits both axes: screen 20x10 and world 4x4 give 5 and 2.5, so 2.5.
			if(sc[0] < sc[1])
			{
				scale_min = sc[0];
			}
			else
			{
				scale_min = sc[1];
			}

			pos = wbound.center;
			if(ScreenBounds.Length > 1)
			{
				UnityEngine.Ray sRay = new UnityEngine.Ray();

				foreach(var t in WorldObjects)
				{
					if(!t.gameObject.activeSelf)
						continue;

					var p_src = t.position;
					var p_src_screen_axis = (p_src-pos)*scale_min + ScreenBound.center;
					p_src_screen_axis.z = 0;

					bool isInsideScreenColider = false;
					foreach(var screen in ScreenBounds)
					{
						if(screen.Contains(p_src_screen_axis))
						{
							isInsideScreenColider = true;
							break;
						}
					}
						
					if(!isInsideScreenColider)
					{
						sRay.origin = p_src_screen_axis;

						UnityEngine.Vector3 pToCam = ScreenBound.center-p_src_screen_axis;
						sRay.direction = pToCam;
						float ray_len = pToCam.magnitude;
						float ray_len_shortest = ray_len;

						foreach(var screen in ScreenBounds)
						{
							float screen_len = ray_len;
							if(screen.IntersectRay(sRay,out screen_len))
								ray_len_shortest = UnityEngine.Mathf.Min(ray_len_shortest , screen_len);
						}
						// Keeps the part of the ray before the first box hit: length 10, hit at 4
						// gives 0.6; later objects use the reduced scale.
						float scl_mul = (ray_len - ray_len_shortest)/ray_len;
						scale_min*= scl_mul;
					}
				}
			}
			scale = scale_min;
		}
	}
}
