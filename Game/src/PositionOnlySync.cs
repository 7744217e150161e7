/*
 * Position-only counterpart of the object mirrors. Read decodes two shorts into a point inside the
 * allowedPositions box, offset by gamePosition. ApplyInterpolated blends two packets in world
 * space, or snaps when they lie too far apart, then copies p2's active flag.
 */
using UnityEngine;
public class PositionOnlySync : SyncObjectBase {
	public class PositionPacket : PacketBase {
		public UnityEngine.Vector3 Position;
	}
	
	public PositionOnlySync(GameObject go, int objectid, UnityEngine.Vector3 _gamePosition, BoxCollider _allowedPositions) : base(go, objectid, _gamePosition, _allowedPositions) {
		
	}
	
	public override PacketBase NewPacket() {
		return new PositionPacket();
	}

	public virtual float GetMaxInterpolatedMovement() {
		return 40;
	}

	public override void ApplyInterpolated(PacketBase bp1, PacketBase bp2, float w1) {
		var tr = this.gameObject.transform;
		
		var p1 = (PositionPacket) bp1;
		var p2 = (PositionPacket) bp2;
		if (p2 != p1) {
			var w2 = 1-w1;
			// A jump longer than GetMaxInterpolatedMovement, 40 by default, skips blending and
			// places the object at p2.
			bool jump = (p2.Position - p1.Position).magnitude > GetMaxInterpolatedMovement();
			if (jump) {
				MonoBehaviour.print("No INterpolation!");
				tr.position = p2.Position;
			} else {
				tr.position = p1.Position * w1 + p2.Position * w2;
			}
			gameObject.SetActive(p2.Active);
		} else {
			gameObject.SetActive(p2.Active);
			tr.position=p2.Position;
		}
		
	}
	protected override bool Read(BitStream stream, PacketBase p) {
		var active=base.Read(stream, p);
		var pp = (PositionPacket) p;
		short vertSmall = 0;
		short horzSmall = 0;
		if (active) {
			// Read even when p is null, so a discarded packet still consumes its bytes.
			stream.Serialize(ref vertSmall);
			stream.Serialize(ref horzSmall);
		}
		if (p==null) return active;
		//packet received!
		
        var collider = this.allowedPositions;
		
        
        var size = Mathf.Max(collider.size.x * collider.transform.localScale.x, collider.size.y * collider.transform.localScale.y);
		var worldscale = 0.00033344448f;
		
		// Same layout as GameObjectSync: vertSmall maps to x and horzSmall to y, with the box
		// shifted by half its larger side.
		pp.Position = (new Vector3(((int)vertSmall * size), ((int)horzSmall * size), 0)
              * worldscale
              + collider.center - new Vector3(1,1,0)* size*0.5f + gamePosition); 
		
		return active;
	}
}
