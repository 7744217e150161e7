/*
 * Mirrors a networked object's 2D position and rotation about Z. Read decodes three shorts into a
 * position inside the allowedPositions box and an angle. ApplyInterpolated blends two such
 * packets, with weight w1 on p1, and snaps to p2 instead when they lie too far apart. LocalMode
 * picks local or world transform properties.
 */
using UnityEngine;
public class GameObjectSync : SyncObjectBase {
	public class GameObjectPacket : PacketBase {
		public Vector3 Position;
		public Quaternion Rotation;
	}
	
	protected bool LocalMode;
	
	public GameObjectSync(GameObject go, int objectid, UnityEngine.Vector3 _gamePosition, BoxCollider _allowedPositions) : base(go, objectid, _gamePosition, _allowedPositions) {
		
	}
	
	public override PacketBase NewPacket() {
		return new GameObjectPacket();
	}
	
	public virtual float GetMaxInterpolatedMovement() {
		return 40;
	}

	public override void ApplyInterpolated(PacketBase bp1, PacketBase bp2, float w1) {
		var tr = this.gameObject.transform;
		var p1 = (GameObjectPacket) bp1;
		var p2 = (GameObjectPacket) bp2;
		if (p2 != p1) {
			var w2 = 1-w1;
			// Moves longer than GetMaxInterpolatedMovement, 40 units by default, are treated as
			// teleports and applied directly from p2.
			bool jump = (p2.Position - p1.Position).magnitude > GetMaxInterpolatedMovement();
			if (jump) {
				MonoBehaviour.print("No INterpolation!");
				if (LocalMode) {
					tr.localPosition = p2.Position;
					tr.localRotation = p2.Rotation;
				} else {
					tr.position = p2.Position;
					tr.rotation = p2.Rotation;
				}
			} else {
				if (LocalMode) {
					// w1 weights p1 and w2 weights p2, so w1 of 0.25 puts the object three
					// quarters of the way to p2.
					tr.localPosition = p1.Position * w1 + p2.Position * w2;
				} else {
					tr.position = p1.Position * w1 + p2.Position * w2;
				}
				
				
				var rotDelta = p2.Rotation * Quaternion.Inverse(p1.Rotation);
				var axis = Vector3.zero;
				float angle=0;
				rotDelta.ToAngleAxis(out angle, out axis);
				// ToAngleAxis gives 0 to 360 degrees, so 350 becomes -10 to turn the short way;
				// with w2 of 0.5 the object turns -5 degrees from p1.
				if (angle > 180) {
					angle-=360;
				} else if (angle < -180) {
					angle+=360;
				}
				
				var intRotation = p1.Rotation * Quaternion.AngleAxis(angle*w2, axis);
				
				if (LocalMode) {
					tr.localRotation = intRotation;
				} else {
					tr.rotation = intRotation;
				}
			}
			gameObject.SetActive(p2.Active);
		} else {
			gameObject.SetActive(p2.Active);
			if (LocalMode) {
				tr.localPosition=p2.Position;
				tr.localRotation = p2.Rotation;
			} else {
				tr.position=p2.Position;
				tr.rotation = p2.Rotation;
			}
		}
		
	}
	
	protected override bool Read(BitStream stream, PacketBase p) {
		var active=base.Read(stream, p);
		var pp = (GameObjectPacket) p;
		short vertSmall = 0;
		short horzSmall = 0;
		short rotSmall = 0;
		if (active) {
			// Fields are only on the wire when the object is active; they are read even when p is
			// null so the stream stays aligned.
			stream.Serialize(ref vertSmall);
			stream.Serialize(ref horzSmall);
			stream.Serialize(ref rotSmall);
		}
		if (p==null) return active;
		//packet received!
		
        var collider = this.allowedPositions;
		
        
        // The larger scaled side of the box sets the scale for both axes.
        var size = Mathf.Max(collider.size.x * collider.transform.localScale.x, collider.size.y * collider.transform.localScale.y);
		var worldscale = 0.00033344448f;
		
		// vertSmall drives x and horzSmall drives y; subtracting half the size shifts the origin,
		// so size 10 and value 0 give center minus 5 plus gamePosition.
		pp.Position = (new Vector3(((int)vertSmall * size), ((int)horzSmall * size), 0)
              * worldscale
              + collider.center - new Vector3(1,1,0)* size*0.5f + gamePosition); // remove 0.5 offset, move to center
		
		{
			// The same factor, scaled by 360, gives degrees around Z.
			var angle = ((int)rotSmall) * worldscale * 360;
			pp.Rotation = Quaternion.Euler(0, 0, angle);
		}
		
		return active;
	}
}
