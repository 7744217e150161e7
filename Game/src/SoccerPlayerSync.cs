using UnityEngine;

// A player is a child of the field, so its pose is applied relative to the field. The packet also
// carries what the host's player shows: the aim arrow and the leaning figure.
public class SoccerPlayerSync : GameObjectSync
{
	public class SoccerPlayerPacket : GameObjectPacket
	{
		public Vector2 Aim;
		public bool IsTouched;
		public bool IsInShotAimMode;
		public Quaternion FigureRotation;
	}

	public SoccerPlayerSync(GameObject go, int objectid, Vector3 _gamePosition, BoxCollider _allowedPositions)
	: base(go, objectid, _gamePosition, _allowedPositions)
	{
		LocalMode = true;
	}

	public override PacketBase NewPacket()
	{
		return new SoccerPlayerPacket();
	}

	override protected bool Read(BitStream stream, PacketBase p)
	{
		bool ret = base.Read(stream, p);
		if (ret)
		{
			short aimX = 0, aimY = 0;
			bool touched = false, shotaimmode = false;
			Quaternion figurerotation = Quaternion.identity;

			// All are read before the null check so the stream stays aligned with the sender.
			stream.Serialize(ref aimX);
			stream.Serialize(ref aimY);
			stream.Serialize(ref touched);
			stream.Serialize(ref shotaimmode);
			stream.Serialize(ref figurerotation);

			if (p == null)
			{
				return ret;
			}

			// The aim comes in twentieths, as Soccer_InputSync sends it to the host.
			SoccerPlayerPacket sP = (SoccerPlayerPacket)p;
			sP.Aim = new Vector2(aimX, aimY) / 20f;
			sP.IsTouched = touched;
			sP.IsInShotAimMode = shotaimmode;
			sP.FigureRotation = figurerotation;
		}
		return ret;
	}

	override public void ApplyInterpolated(PacketBase p1, PacketBase p2, float w1)
	{
		base.ApplyInterpolated(p1, p2, w1);

		SoccerPlayer player = gameObject.GetComponent<SoccerPlayer>();

		SoccerPlayerPacket sP1 = (SoccerPlayerPacket)p1;
		SoccerPlayerPacket sP2 = (SoccerPlayerPacket)p2;
		// w1 weights p1: 1 gives p1's values, 0 gives p2's; touch states come from p2.
		w1 = Mathf.Clamp01(w1);

		player.controllerAim = sP1.Aim * w1 + sP2.Aim * (1f - w1);
		player.controllerIsTouched = sP2.IsTouched;
		player.controllerIsInShotAimMode = sP2.IsInShotAimMode;
		player.simulatedFigureRotation = Quaternion.Slerp(sP2.FigureRotation, sP1.FigureRotation, w1);
	}
}
