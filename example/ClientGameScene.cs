using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("GameServer")]
[assembly: InternalsVisibleTo("Tests")]

// The online client scene: the local scene's camera, texts, results board, exit pusher and creator (with the same
// prefabs), the server info texts, and GARTANEX_Client with the scene's network view (scene view 1) for the login
// and CreateGameReceiver RPCs. Watcher: with GARTANEX_WatchingClient (code typed in the text field, Return).
// Automated: AutomatedTestController (made by Program's --auto) drives the menu and the game.
public static class ClientGameScene
{
	public static bool Watcher;

	public static void Build()
	{
		Camera cam = LocalGameScene.Gui();
		LocalGameScene.Creator();
		ServerInfoText info = SceneKit.Add<ServerInfoText>(cam.gameObject, "ServerInfo");
		info.TopText = SceneKit.Text(info.gameObject, "PingText", "", -60f, 46f);
		info.CenterTextBox = SceneKit.Child(info.gameObject, "CenterTextBox");
		info.CenterText = SceneKit.Text(info.CenterTextBox, "CenterText", "");
		// Started without the menu (--watch, --scene): the analytics object the menu leaves behind.
		if (GARTANEX_Global.Instance == null)
		{
			GameObject g = new GameObject("GARTANEX_Global");
			g.AddComponent<GoogleAnalyticsV4>();
			g.AddComponent<GARTANEX_Global>().isTestMode = true;
		}
		GameObject client = new GameObject("Client");
		client.AddComponent<NetworkView>().viewID = NetworkViewID.Scene(1);
		client.AddComponent<GARTANEX_Client>();
		client.AddComponent<GARTANEX_NetworkRPCs>();
		if (Watcher)
			client.AddComponent<GARTANEX_WatchingClient>();
	}

	// Start of a process with --auto: the controller survives loads and walks the online menu by itself.
	public static void Automate()
	{
		new GameObject("AutomatedTestController").AddComponent<AutomatedTestController>();
	}
}
