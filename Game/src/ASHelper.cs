using UnityEngine;

// Maths helpers. View sizes are full extents in world units on the game plane (z = 0) of the
// orthographic main camera, whose orthographicSize is half the view height.
public class ASHelper
{
	public static float OrthoSize2ViewHeight(float orthoSize)
	{
		return orthoSize * 2f;
	}

	public static float OrthoSize2ViewWidth(float orthoSize)
	{
		return orthoSize * 2f * Camera.main.aspect;
	}

	public static float ViewHeight2OrthoSize(float height)
	{
		return height * 0.5f;
	}

	public static float ViewWidth2OrthoSize(float width)
	{
		return width * 0.5f / Camera.main.aspect;
	}

	public static Vector3 Viewport2GamePlane(Vector2 viewport)
	{
		Vector3 p = Camera.main.ViewportToWorldPoint(viewport);
		p.z = 0f;
		return p;
	}

	public static Vector3 Clamp3(Vector3 v, Vector3 min, Vector3 max)
	{
		return new Vector3(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y), Mathf.Clamp(v.z, min.z, max.z));
	}

	// Smooth S-curve from 0 to 1 over [0, 1]; held at the ends outside it.
	public static float Sigmoid(float x)
	{
		x = Mathf.Clamp01(x);
		return x * x * (3f - 2f * x);
	}

	// The numbers 0 to n-1 in random order.
	public static int[] CreateRandomPermutation(int n)
	{
		int[] p = new int[n];
		for(int i = 0; i < n; i++)
		{
			int j = Random.Range(0, i + 1);
			p[i] = p[j];
			p[j] = i;
		}
		return p;
	}
}
