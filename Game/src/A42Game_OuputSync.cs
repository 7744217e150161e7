/*
 * Client-side receiver for a networked game's state. InitOnClient binds this object's NetworkView
 * to the view ID sent by the server and makes this component the observed one, so Unity then calls
 * OnSerializeNetworkView with each state packet. Each packet carries the remaining game time and a
 * list of object entries, which are read into the SyncObjectBase instances held in
 * Client_ID2ObjectData. Tracked objects that a packet does not mention get a Read with a null
 * stream instead. UpdateInterpolations is a protected hook that moves every tracked object toward
 * the client's current playback time, and DestroyObject removes an entry after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public abstract class A42Game_OuputSync : MonoBehaviour
{


    /// <summary>
    /// An entry with this ID is never looked up in Client_ID2ObjectData; it always goes down the
    /// create-new-object path.
    /// </summary>
    public const char NoOBjectID = (char)255;
    public NetworkViewID NVID;
    //references
    protected BoxCollider allowedPositionBox;

    /// <summary>
    /// Maps object IDs read from the stream to their client-side objects; the char IDs from the
    /// packet are widened to int keys.
    /// </summary>
    protected Dictionary<int, SyncObjectBase> Client_ID2ObjectData = new Dictionary<int, SyncObjectBase>();

    protected short gameTimeLeft;

    public const int NetworkResolution = 3000;


    public void InitOnClient(bool reliable)
    {
        GetComponent<NetworkView>().viewID = NVID;
        // ReliableDeltaCompressed sends only changed state and resends it if lost; Unreliable
        // sends the full state each time, so a lost packet is just replaced by the next one.
        GetComponent<NetworkView>().stateSynchronization = (reliable ? NetworkStateSynchronization.ReliableDeltaCompressed : NetworkStateSynchronization.Unreliable);
        // Must be set so that Unity routes this view's serialization to OnSerializeNetworkView
        // below.
        GetComponent<NetworkView>().observed = this;
        // Adds the component that handles the server's UI RPCs to the same object as this
        // NetworkView.
        gameObject.AddComponent<GARTANEX_GameRPCS>();
    }


    public short GetGameTimeLeft()
    {
        return gameTimeLeft;
    }

    bool forceSendPacketBit = false;






    protected void DestroyObject(int objectid, float ttl)
    {
        StartCoroutine(DestroyObjectCoroutine(objectid, ttl));
    }

    IEnumerator DestroyObjectCoroutine(int objectid, float ttl)
    {
        // The entry stays readable in Client_ID2ObjectData until the delay ends; then the
        // GameObject and the entry are removed together.
        yield return new WaitForSeconds(ttl);
        GameObject go = Client_ID2ObjectData[objectid].gameObject;
        Destroy(go);
        Client_ID2ObjectData.Remove(objectid);
    }


    protected virtual void UpdateInterpolations()
    {
        //Calls the update function on every synced object
        double playbackTime = Singleton<GARTANEX_Client>.Instance.GetCurrentPlaybackTime();
        foreach (SyncObjectBase data in Client_ID2ObjectData.Values)
        {
            data.UpdateInterpolation(playbackTime);
        }
    }


    protected virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (stream.isReading)
        {
            // Packet age from the server's send timestamp to now, fed into the client's
            // travel-time estimate.
            float delayTime = (float)(Network.time - info.timestamp);
            Singleton<GARTANEX_Client>.Instance.UpdateEstimatedTravelTime(delayTime);
        }
        if (stream.isWriting)
        {

        }
        else //Client
        {

            //Game Time
            stream.Serialize(ref gameTimeLeft);


            char listsize = (char)0;
            // Every object read from this packet is stamped with the same server send time.
            double timestamp = info.timestamp;

            // Mark every object before reading the list; objects whose flag is still set after the
            // list get Read(null, timestamp) in the loop further down.
            foreach (SyncObjectBase data in Client_ID2ObjectData.Values)
            {
                data.WaitingForData = true;
            }

            // The entry count comes as a char, so a list holds 0 to 65535 entries. The order of
            // Serialize calls must match the server's write order exactly.
            stream.Serialize(ref listsize);

            char objectid;
            char typeid;

            for (int a = 0; a < listsize; a++)
            {
                objectid = (char)0;
                typeid = (char)0;
                stream.Serialize(ref objectid);
                stream.Serialize(ref typeid);


                // A known ID updates that object in place; otherwise the type ID selects a new
                // object, which consumes this entry's data and keeps the stream aligned for the
                // next entry.
                if (objectid != NoOBjectID && Client_ID2ObjectData.ContainsKey(objectid))
                {
                    Client_ID2ObjectData[objectid].Read(stream, timestamp);
                }
                else
                {
                    //create a new object
                    SyncObjectBase newObject = SyncObjectBase.CreateInstanceOfType(typeid, transform.position, allowedPositionBox);
                    newObject.Read(stream, timestamp);
                }
            }
            foreach (SyncObjectBase data in Client_ID2ObjectData.Values)
            {
                if (data.WaitingForData)
                {
                    // A null stream tells the object that this packet held no data for it.
                    data.Read(null, timestamp);
                }
            }

            //Have objects to destroy?
            bool hasgameevent = false;
            stream.Serialize(ref hasgameevent);


        }
    }






    protected A42Game_OuputSync()
    {
    }
}
