/*
 * Handles objects sent as one packet: Read takes a float offset from the stream and adds it to the
 * packet's send time, giving the playback time GetPlaybackTime returns, while interpolation does
 * nothing.
 */
using UnityEngine;

public abstract class SinglePacketSync : SyncObjectBase
{
    protected float creation2SendtimeDelta;
    protected readonly double creationNetworkTime;

    protected double playbackTime;

    public SinglePacketSync(GameObject go, int objectid, Vector3 _gamePosition, BoxCollider _allowedPositions)
    :base(go, objectid, _gamePosition, _allowedPositions)
    {

        creationNetworkTime = Network.time;
    }

    public double GetPlaybackTime() { return playbackTime; }

    public override void ApplyInterpolated(PacketBase p1, PacketBase p2, float w1)
    {
    }

    public override void Read(BitStream s, double sendtime)
    {
        s.Serialize(ref creation2SendtimeDelta);
        playbackTime = sendtime + creation2SendtimeDelta;
    }

}
