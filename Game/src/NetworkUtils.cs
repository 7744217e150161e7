using UnityEngine;

public static class NetworkUtils
{
	// RPCs carry colours as Vector3 (r, g, b); alpha is always 1.
	public static Color ToColor(Vector3 v)
	{
		return new Color(v.x, v.y, v.z);
	}
}
