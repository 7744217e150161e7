using UnityEngine;

// The ball is a child of the field, so its pose is applied relative to the field, which may be
// turned.
public class SoccerBallSync : GameObjectSync
{
	public SoccerBallSync(GameObject go, int objectid, Vector3 _gamePosition, BoxCollider _allowedPositions)
	: base(go, objectid, _gamePosition, _allowedPositions)
	{
		LocalMode = true;
	}
}
