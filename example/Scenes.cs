using UnityEngine;

// The game's scenes by name and index, as the engine's build settings list them.
public static class Scenes
{
	public static void Register()
	{
		PlayerLoop.RegisterScene("OnlineGameSetup", MenuScene.Build);
		PlayerLoop.RegisterScene("LocalGameScene", LocalGameScene.Build);
		PlayerLoop.RegisterScene("ClientGameScene", ClientGameScene.Build);
	}
}
