/*
 * Drives the label on the waiting screen. While a game search is running it checks the main server
 * connection every frame, shows a search timer or a start countdown, and hands connection failures
 * to OnlineSetupControl. Offline games only show a fixed text. Banners are shown only for online
 * waits and are hidden when the screen is disabled.
 */
using UnityEngine;

public class WaitingForGameControl : MonoBehaviour {


    public UILabel Text;

    bool wasConnectedToServer;
    public float startWaitingTime;

    // Use this for initialization
    void OnEnable()
    {
        if(OnlineSetupControl.IsOfflineGame) {
            Text.text = "Starting game!";
        } else {
            Text.text = "Searching for Opponents";
            ASGlobal.Instance.ShowBanners();
        }
        wasConnectedToServer = false;
	}

    void OnDisable()
    {
        ASGlobal.Instance.HideBanners();
    }

    // Update is called once per frame
    void Update () {
        if(OnlineSetupControl.IsOfflineGame) {
            return;
        }
        ClientMainServerConnection client = ClientMainServerConnection.Instance;
        // Once the start command has arrived, this screen stops updating and reports no more
        // errors.
        if (client != null && client.GameStart_ReceivedStartCommand)
        {
            return;
        }

        if (client == null || !client.IsClientConnected())
        {

            // The error depends on whether a connection was ever seen during this wait: a lost
            // connection gets its own message, and no connection at all gets the could-not-connect
            // message.
            if (wasConnectedToServer)
            {
                OnlineSetupControl.Instance.ShowErrorDialog("Lost connection to Server!", false);
            }
            else
            {
                OnlineSetupControl.Instance.ShowCouldNotConnectError();
            }
        }
        else { 
            wasConnectedToServer = true;
            string updatetext = string.Empty;
            if(client.GameStart_FoundOpponents) {

                // Seconds left is the scheduled delay minus the time since it was received,
                // clamped at 0; for example, a delay of 5 received 2.3 s ago rounds to 3.
                int timeToStart = Mathf.Max(Mathf.RoundToInt(client.GameStart_ScheduledTime - (Time.realtimeSinceStartup - client.GameStart_ReceiveTime)), 0);
                if (timeToStart == 0) {
                    updatetext += "Starting game!";
                }
                else {
                    updatetext += "Starting in " + timeToStart + " seconds";
                    // While the countdown runs, the search start keeps moving to now, so if
                    // opponents are lost the search timer counts from the last countdown frame.
                    startWaitingTime = Time.realtimeSinceStartup;
                }

            }
            else {
                int waitingTime = Mathf.RoundToInt(Time.realtimeSinceStartup - startWaitingTime);
                updatetext = ("Searching for Opponents (" + waitingTime + "s)");
            }
            // The label is written only when its text changes.
            if(!Text.text.Equals(updatetext)) {
                Text.text = updatetext;
            }
        }
	}
}
