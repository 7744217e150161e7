using UnityEngine;

// A one-shot packet that plays an effect or sound of GARTANEX_GameCreator.EffectsAndSounds at a
// position relative to the game, as the host's InstantiateEffect asked for.
public class InstantiatePrefabSync : SinglePacketSync
{
	public InstantiatePrefabSync(GameObject go, int objectid, Vector3 _gamePosition, BoxCollider _allowedPositions)
	: base(go, objectid, _gamePosition, _allowedPositions)
	{
	}

	public override void Read(BitStream s, double sendtime)
	{
		base.Read(s, sendtime);

		short effectid = 0;
		Vector3 pos = Vector3.zero;
		float scalevolume = 0, pitch = 0, ttl = 0;
		s.Serialize(ref effectid);
		s.Serialize(ref pos);
		s.Serialize(ref scalevolume);
		s.Serialize(ref pitch);
		s.Serialize(ref ttl);

		Singleton<GARTANEX_GameCreator>.Instance.CreateEffect(effectid, pos + gamePosition, scalevolume, pitch, ttl);
	}
}
