// Stand-in for FarseerUnity's FSShapeComponent (not the real one): one fixture of the nearest FSBodyComponent at or above it.
using UnityEngine;

public class FSShapeComponent : MonoBehaviour
{
	public Vector2[] PolygonCoordinates = new Vector2[0];
	public float CircleRadius = 0.5f;
	public float Density = 1f;
	public float Restitution;
}
