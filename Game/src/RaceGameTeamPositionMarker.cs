/*
 * On startup, tints a team's marker with its colour at 0.55 alpha on the car mesh and spline
 * outline; non-server clients also register it with the two-player camera.
 */
using UnityEngine;

public class RaceGameTeamPositionMarker : MonoBehaviour
{
	public RaceGameTeamPositionMarker()
	{
	}

	private void Start()
	{
		TeamColor.a = 0.55f;
		TeamCarRenderer.material.color = TeamColor;
		Borderline.outlineColor1 = TeamColor;
		Borderline.RefreshMesh(false, false, false);
		if (!Network.isServer && Singleton<TwoPlayerFunCamera>.IsThereInstance())
			Singleton<TwoPlayerFunCamera>.Instance.AddVisibleObject(base.transform);
	}

	private void Update()
	{
	}

	public Color TeamColor;

	public MeshRenderer TeamCarRenderer;

	public RageSpline Borderline;
}
