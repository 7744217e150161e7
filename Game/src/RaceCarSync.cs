using UnityEngine;

public class RaceCarSync : GameObjectSync
{
	public class CarPacket : GameObjectPacket
	{
		public float enginePitch;
		public float engineVolume;
		public float tireVolume;
	}

	private const float MaxPitch = 3F;
	private const float MaxVolume = 1F;

	public RaceCarSync(GameObject go, int objectid, Vector3 _gamePosition, BoxCollider _allowedPositions)
	: base(go, objectid, _gamePosition, _allowedPositions)
	{
	}

	public override PacketBase NewPacket()
	{
		return new CarPacket();
	}

	override protected bool Read(BitStream stream, PacketBase p)
	{
		bool ret = base.Read(stream, p);
		if (ret)
		{
			char pitch = (char)0, volume = (char)0, tires = (char)0;

			// All three are read before the null check so the stream stays aligned with the sender.
			stream.Serialize(ref pitch);
			stream.Serialize(ref volume);
			stream.Serialize(ref tires);

			if (p == null)
			{
				return ret;
			}

			// Each sound value comes as one char in 0..255 of its maximum.
			CarPacket cP = (CarPacket)p;
			cP.enginePitch = pitch / 255.0f * MaxPitch;
			cP.engineVolume = volume / 255.0f * MaxVolume;
			cP.tireVolume = tires / 255.0f * MaxVolume;
		}
		return ret;
	}

	override public void ApplyInterpolated(PacketBase p1, PacketBase p2, float w1)
	{
		base.ApplyInterpolated(p1, p2, w1);

		CarPhysics car = gameObject.GetComponent<CarPhysics>();

		CarPacket cP1 = (CarPacket)p1;
		CarPacket cP2 = (CarPacket)p2;
		// w1 weights p1: 1 gives p1's values, 0 gives p2's.
		w1 = Mathf.Clamp01(w1);

		car.enginePitch = cP1.enginePitch * w1 + cP2.enginePitch * (1f - w1);
		car.engineVolume = cP1.engineVolume * w1 + cP2.engineVolume * (1f - w1);
		car.tireVolume = cP1.tireVolume * w1 + cP2.tireVolume * (1f - w1);
	}
}
