/*
 * Parses a semicolon-separated watch code into the client's server IP, port, password and room ID
 * when the scene wakes. Typing a new code into the on-screen field and pressing Return stores it
 * and reloads the scene, so Awake parses it again.
 */
using UnityEngine;

public class GARTANEX_WatchingClient : Singleton<GARTANEX_WatchingClient>
{

	public static string WatchingClientCode = string.Empty;
    [HideInInspector]
    public string WatchingRoomID;
    private string newWatchingCode;
    private bool codeOk = false;

    private void Awake()
    {
		// Trimmed so that spaces around a pasted code don't break the field parsing.
		if (WatchingClientCode != null) {
			WatchingClientCode = WatchingClientCode.Trim();
		}

        newWatchingCode = string.Empty;

        GARTANEX_Client client = Singleton<GARTANEX_Client>.Instance;
        codeOk = false;
        // The expected order is ip;port;password;room. A missing field or a non-numeric port
        // throws, the message is printed and codeOk stays false, but fields assigned before the
        // failure stay set.
        if (WatchingClientCode.Length > 0)
        {
            try
            {
                string[] fields = WatchingClientCode.Split(';');
                GARTANEX_Client.ServerIP = fields[0];
                GARTANEX_Client.ServerPort = int.Parse(fields[1]);
                GARTANEX_Client.Password = fields[2];
                WatchingRoomID = fields[3];

                codeOk = true;
                newWatchingCode = string.Empty;
            }
            catch (System.Exception e)
            {
                MonoBehaviour.print("Failed to start " + e.Message);
            }
        }
    }

    public bool IsCodeOK()
    {
        return codeOk;
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Return))
        {
            // The field is static, so the new value survives the reload below and is read by
            // Awake.
            WatchingClientCode = newWatchingCode;
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    void OnGUI()
    {
        newWatchingCode = GUI.TextField(new Rect(50, Screen.height - 20, 300, 20), newWatchingCode);
    }
}
