/*
 * Base of the networked object mirrors. A static table maps small numeric type ids, given in
 * registration order, to subclasses; each instance looks up its own id, and CreateInstanceOfType
 * builds one by reflection. Read(BitStream, double) decodes each update into a timestamped packet
 * and appends it in time order. UpdateInterpolation then picks the two packets around the playback
 * time and hands them to the subclass's ApplyInterpolated.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine;
public abstract class SyncObjectBase {
	public class PacketBase {
		public double SendTime;
		public bool Active;
	}
	public readonly int objectID;
	public readonly BoxCollider allowedPositions;
	public readonly UnityEngine.Vector3 gamePosition;
	public readonly GameObject gameObject;
    public readonly char TypeID;
	private LinkedList<PacketBase> packets;
	public bool WaitingForData;
	
	protected static Dictionary<int, System.Type> SyncTypes = new Dictionary<int, System.Type>();
	
	static SyncObjectBase() {
		// Ids follow the order of these lines, so InstantiatePrefabSync is 0 and RaceCarSync is 6;
		// inserting or reordering lines changes every later id.
		int syntypeid=0;
		SyncTypes.Add(syntypeid++, typeof(InstantiatePrefabSync));
		SyncTypes.Add(syntypeid++, typeof(PositionOnlySync));
		SyncTypes.Add(syntypeid++, typeof(GameObjectSync));
		SyncTypes.Add(syntypeid++, typeof(TankObjectSync));
		SyncTypes.Add(syntypeid++, typeof(SoccerPlayerSync));
		SyncTypes.Add(syntypeid++, typeof(SoccerBallSync));
		SyncTypes.Add(syntypeid++, typeof(RaceCarSync));
	}
	public SyncObjectBase(GameObject go, int objectid, UnityEngine.Vector3 _gamePosition, BoxCollider _allowedPositions) {
		this.gameObject = go;
		this.objectID=objectid;
		this.gamePosition = _gamePosition;
		this.allowedPositions = _allowedPositions;
		
		
		bool typekeyfound=false;
		foreach(int typekey in SyncTypes.Keys) {
			char typeid = (char)typekey;
			// The char key converts back to int for the lookup, and the matching key becomes this
			// instance's TypeID.
			if (SyncTypes[typeid] == GetType()) {
				TypeID = typeid;
				typekeyfound=true;
			}
		}
		
		if (!typekeyfound) {
			MonoBehaviour.print("Warning: "+ GetType()+ " was not added to "+ SyncTypes);
		}
		
	}
    public char GetTypeID() {
        return TypeID;
    }
	public static SyncObjectBase CreateInstanceOfType(char typeid, UnityEngine.Vector3 _gamePosition, BoxCollider _allowedPositions) {
		if (!SyncTypes.ContainsKey(typeid)) {
			MonoBehaviour.print("SyncType "+ (int)typeid +" not found!");
		}
		ConstructorInfo ci = SyncTypes[typeid].GetConstructor(new Type[]{typeof(GameObject), typeof(int), typeof(UnityEngine.Vector3), typeof(BoxCollider)});
		
		// Builds through the four-argument constructor each registered type is looked up by,
		// passing a null GameObject and object id 255, so Read only consumes data for the new
		// instance.
		return (SyncObjectBase) ci.Invoke(new System.Object[]{null, 255, _gamePosition, _allowedPositions});
	}
	public void ClearPackets() {
		if (packets!=null)
			packets.Clear();
	}
	public virtual void UpdateInterpolation(double playbacknetworktime) {
		if (packets == null || packets.Count == 0) return;
        var playbackpackage = packets.First;
		
		// Walks forward while the next packet is already due, dropping the head on each step after
		// the first so one packet stays before the current one. Example: packets at 1, 2 and 3
		// with playback 2.5 stop at 2, giving from 2, to 3 and w1 = (3 - 2.5) / (3 - 2) = 0.5.
		while(playbackpackage.Next!=null && playbackpackage.Next.Value.SendTime < playbacknetworktime) {
			if (playbackpackage.Previous!=null) {
				packets.RemoveFirst();
			}
			playbackpackage = playbackpackage.Next;
		}
        var from = playbackpackage.Value;
		var to = from;
        float w1=1;
		
		if (playbackpackage.Next!=null) {
			to = playbackpackage.Next.Value;
			if (to.SendTime > from.SendTime) {
				// Equal send times leave w1 at 1, which shows from alone.
				w1 = (float) ((to.SendTime - playbacknetworktime) / (to.SendTime - from.SendTime));
			}
		} else if (playbackpackage.Previous!=null) {
			from = playbackpackage.Previous.Value;
			to = playbackpackage.Value;
			w1 = 0;
		}

		// A playback time earlier than the oldest kept packet applies nothing.
		if (from.SendTime > playbacknetworktime) return;


		ApplyInterpolated(from,to,w1);
	}

    public abstract void ApplyInterpolated(PacketBase p1, PacketBase p2, float w1);
	
	public virtual PacketBase NewPacket() {
		return new PacketBase();
	}
	
	public virtual void Read(BitStream s, double sendtime) { 
		WaitingForData = false;
		if (this.gameObject == null) {
			Read(s, null);
			return;
		}
		
		if (packets==null) {
			packets = new LinkedList<PacketBase>();
		}
		
		// An update older than the newest buffered one is read with a null packet, which consumes
		// its bytes but discards it.
		if (packets.Count>0 && packets.Last.Value.SendTime > sendtime) {
			Read(s, null);
			return;
		}

		var p = NewPacket();
		p.SendTime = sendtime;
		Read(s,p);

		packets.AddLast(p);
	}
	
	protected virtual bool Read(BitStream stream, PacketBase p) {
		// A null stream yields an inactive result.
		if (stream == null) {
			if (p!=null)
				p.Active=false;
			return false;
		}
		
		var active=false;
		stream.Serialize(ref active);
		if (p!=null) {
			p.Active=active;
		}
		return active;
	}

}
