/*
 * Fills the zone list from the server's zone dictionary, using pre-placed buttons ordered top to
 * bottom. Every half second it pings one random game server per zone over UDP and colours each
 * zone's ping label. Until SetZones is called, a waiting window is shown and connection or
 * response timeouts raise errors. Clicks on a zone button are passed to OnlineSetupControl with
 * that zone's data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class ZoneSelectionList : MonoBehaviour {

    const float MaxPingTime = 1f;
    const float MaxPingInterval = 0.5f;

    public GameObject WaitingForResponseWindow;

    ZoneButton[] buttons;
    
    float timeToNextPing;
    int currentPingZone;
    Ping currentPing;
    int zoneCount;
    float currentPingSendTime;
    bool waitingForResponse;
    float waitingTime;

    UDP_Ping udpPing;

    void Awake()
    {
        if(buttons == null)
            buttons = GetComponentsInChildren<ZoneButton>();

        // Sorts by descending y, so buttons[0] is the topmost button and zones fill the list from
        // the top.
        Array.Sort(buttons, (e1, e2) => e2.transform.position.y.CompareTo(e1.transform.position.y));
        foreach(ZoneButton b in buttons) {
            // Points each button's message at this object, where OnZoneButtonPressed receives it.
            UIButtonMessage buttonmessage = b.GetComponent<UIButtonMessage>();
            buttonmessage.target = gameObject;
        }
        Clear();
    }

    void OnEnable()
    {
        // A fresh UDP_Ping for each enable, released again in OnDisable.
        udpPing = new UDP_Ping();
        waitingForResponse = true;
        WaitingForResponseWindow.SetActive(true);
        waitingTime = 0;
    }

    void OnDisable()
    {
        udpPing.Destroy();
    }

    public void Clear()
    {
        zoneCount = 0;
        foreach(ZoneButton z in buttons) {
            z.gameObject.SetActive(false);
            z.ZoneData = null;
        }
    }

    public ZoneButton[] GetButtons()
    {
        return buttons;
    }

    public int GetZoneCount()
    {
        return zoneCount;
    }


    public void SetZones(Dictionary<string, object> newzones)
    {
        print("Set Zones Called " + newzones.Count);
        timeToNextPing = 0;
        Clear();
        if (currentPing != null) {
            currentPing.DestroyPing();
            
        }
        currentPing = null;
        waitingForResponse = false;
        WaitingForResponseWindow.SetActive(false);

        int i = 0;
        
        // Maps each server IP to its zone button so UDP replies can be matched back; an IP listed
        // in several zones stays with the first one.
        ip2ZoneButton.Clear();

        foreach (string zonename in newzones.Keys) {
            // Zones take buttons in key order, so there must be no more zones than buttons or the
            // index goes out of range.
            ZoneButton zoneButton = buttons[i];
            zoneButton.gameObject.SetActive(true);
            Dictionary<string, object> zone = (Dictionary<string, object>)newzones[zonename];
            // Expects ClientCount as a numeric string and ServerIPs as a list of strings; anything
            // else makes the parse or the cast throw.
            int clients = int.Parse((string)zone["ClientCount"]);
            List<object> gameservers = (List<object>)zone["ServerIPs"];
            
            List<string> gameserversips = new List<string>();
            foreach (object o in gameservers)
            {
                string ip = (string)o;
                gameserversips.Add(ip);
                if(!ip2ZoneButton.ContainsKey(ip))
                        ip2ZoneButton.Add(ip, zoneButton);
            }

            {
                ZoneData data = new ZoneData();
                data.Button = zoneButton;
                zoneButton.ZoneData = data;
                data.GameServerIps = gameserversips;
                data.ZoneName = zonename;
                zoneButton.UIPing.text = "-";
                zoneButton.UIPlayer.text = string.Empty+clients + " Players";
                zoneButton.UIZoneName.text = zonename;
                i++;
            }
        }

        zoneCount = newzones.Count;
        currentPingZone = 0;
    }

    private void SetZone(int zoneid, string zonename, List<string> gameservers, int clients)
    {

    }
    
    public void OnZoneButtonPressed(GameObject zonebutton)
    {
        ZoneButton zb = zonebutton.GetComponent<ZoneButton>();
        print("Zone Selected "+zb.ZoneData.ZoneName);
        OnlineSetupControl.Instance.OnZoneSelected(zb.ZoneData);
    }

    public ZoneData GetSelectedZone()
    {
        return null;
    }

    void Update()
    {



        // With zones loaded and none present, the error dialog is requested again on every frame.
        if(!waitingForResponse) {
            if(zoneCount > 0) {
                UpdateUDPPings();
            }
            else {
                OnlineSetupControl.Instance.ShowErrorDialog("No Gaming Zones available!\nTry later!", false);
            }
        }
        else {
            waitingTime += Time.deltaTime;

            ClientMainServerConnection client = ClientMainServerConnection.Instance;
            // The timeout used depends on the state: one for not being connected at all, another
            // for a connection that sends no zone list.
            if(client == null || !client.IsClientConnected()) {
                if(waitingTime > OnlineSetupControl.WaitingForConnectionTimeout) {
                    OnlineSetupControl.Instance.ShowCouldNotConnectError();
                }
            }
            else {
                if(waitingTime > OnlineSetupControl.WaitingForResponseTimeout) {
                    OnlineSetupControl.Instance.ShowCouldNotConnectError();
                }
            }
        }
    }


    Dictionary<string, ZoneButton> ip2ZoneButton = new Dictionary<string, ZoneButton>();
    void UpdateUDPPings()
    {
        timeToNextPing -= Time.deltaTime;
        if (timeToNextPing < 0) {
            timeToNextPing = MaxPingInterval;
            for (int i = 0; i < zoneCount; i++)
            {
                ZoneButton b = buttons[i];
                
                List<string> gameservers = b.ZoneData.GameServerIps;
                // A random server of the zone is pinged each round, so the shown ping can come
                // from a different server each time.
                string ip = gameservers[UnityEngine.Random.Range(0, gameservers.Count)];

                udpPing.SendPing(ip, 25000);
            }

        }

        List<UDP_Ping.ResponseData> responses = udpPing.GetResponses();

        foreach (UDP_Ping.ResponseData r in responses)
        {
            // Replies from IPs not in the current zone list are ignored.
            if(ip2ZoneButton.ContainsKey(r.ip)) {
                ZoneButton b = ip2ZoneButton[r.ip];
                ZoneData data = b.ZoneData;
                data.AvgPing = r.pingtime;

                if(r.failed) {
                    b.UIPing.color = Color.red;
                    b.UIPing.text = "-";
                }
                else { 
                    b.UIPing.text = string.Empty + r.pingtime + "ms";
                    // Thresholds at 120 and 250 ms: for example, 180 ms is shown in yellow.
                    if(r.pingtime < 120)
                    {
                        b.UIPing.color = Color.green;
                    }
                    else if(r.pingtime < 250)
                    {
                        b.UIPing.color = Color.yellow;
                    }
                    else {
                        b.UIPing.color = Color.red;
                    }

                }
            }
        }
    }
    /// <summary>
    /// Pings one zone at a time with Unity's Ping and cycles through the zones in order, starting a
    /// new ping only after the previous one has finished or timed out.
    /// </summary>
    void UpdatePings()
    {
        if(currentPing != null)
        {
            ZoneData data = buttons[currentPingZone].ZoneData;
            if(currentPing.isDone) {
                data.AvgPing = currentPing.time;
                currentPingZone = ((currentPingZone + 1) % zoneCount);
                currentPing = null;
                data.Button.UIPing.text = string.Empty + Mathf.RoundToInt(data.AvgPing) + "ms";
            }
            else {
                
                // A ping without an answer after MaxPingTime counts as that value and moves on to
                // the next zone.
                if(Time.realtimeSinceStartup - currentPingSendTime > MaxPingTime) {
                    data.Button.UIPing.text = "-";
                    data.AvgPing = MaxPingTime;
                    currentPingZone = ((currentPingZone + 1) % zoneCount);
                    currentPing = null;
                }
            }
        }
        if(currentPing == null)
        {
            // Waits at least MaxPingInterval between ping starts, and needs at least one zone.
            if (Time.realtimeSinceStartup - currentPingSendTime <= MaxPingInterval)
                return;
            if (buttons == null || buttons.Length == 0 || zoneCount == 0) return;
            currentPingZone = currentPingZone % zoneCount;
            List<string> gameservers = buttons[currentPingZone].ZoneData.GameServerIps;
            string ip = gameservers[UnityEngine.Random.Range(0, gameservers.Count)];
            currentPingSendTime = Time.realtimeSinceStartup;
            currentPing = new Ping(ip);
        }
    }
}
