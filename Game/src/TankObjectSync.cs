/*
 * Adds engine sound to game object sync: Read decodes two quantized values after the base fields,
 * and ApplyInterpolated blends them into TankPhysics.
 */
using UnityEngine;

public class TankObjectSync : GameObjectSync {

	public class TankPacket : GameObjectPacket {
		public float engineVolume;
		public float enginePitch;
	};


	private const float MaxPitch = 2F;
	private const float MaxVolume = 2F;

	public TankObjectSync (GameObject go, int objectid, Vector3 _gamePosition, BoxCollider _allowedPositions)
	:base(go,objectid, _gamePosition, _allowedPositions)
	{
	}

	public override PacketBase NewPacket()
	{
		return new TankPacket ();
	}

	override protected bool Read(BitStream stream, PacketBase p)
	{
		bool ret = base.Read (stream, p);
		if (ret) {

			char volume = (char)0, pitch = (char)0;

			// Both values are read even when p is null, so the stream moves past this packet's
			// fields.
			stream.Serialize (ref volume);
			stream.Serialize (ref pitch);

			if (p == null) {
				return ret;
			}

			TankPacket tP = (TankPacket)p;

			// A raw 255 gives MaxVolume (2) and 0 gives 0; 127 gives about 0.996.
			tP.engineVolume = ((volume / 255.0f) * MaxVolume);
			tP.enginePitch = ((pitch / 255.0f) * MaxPitch);

		}
		return ret;
	}

	override public void ApplyInterpolated(PacketBase p1, PacketBase p2, float w1)
	{

		base.ApplyInterpolated (p1, p2, w1);

		TankPhysics tP = gameObject.GetComponent<TankPhysics> ();

		TankPacket tP1 = (TankPacket)p1;
		TankPacket tP2 = (TankPacket)p2;
		w1 = Mathf.Clamp01 (w1);

		// w1 weights p1: with w1 0.25 and volumes 1 and 2, the result is 0.25 + 1.5 = 1.75.
		float volume = tP1.engineVolume * w1 + tP2.engineVolume * (1f - w1);
		float pitch = tP1.enginePitch * w1 + tP2.enginePitch * (1f - w1);

		tP.engineVolume = volume;
		tP.enginePitch = pitch;
	}
}
