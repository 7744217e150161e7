/*
 * Drives the menus through Commands, whose Start and Execute return text in which new dialogs,
 * toggled controls and scene loads show on lines starting with "+ ", then checks the local game
 * settings and the saved reflect option.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which matters because this test changes
/// static settings and PlayerPrefs.
/// </summary>
[Collection("Engine")]
public class MenuTests
{
	// A person picks 2 vs 2, Tank Fight, a paid map (purchase dialog), a free map without reflecting shots, and Play.
	[Fact]
	public void LocalTankSetupStartsTheLocalGameScene()
	{
		PlayerLoop.Reset();
		OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.FirstStart;
		string prefs = Path.Combine(Path.GetTempPath(), "menu-test.prefs");
		// File.Delete does not throw for a missing file, and deleting first keeps settings from an
		// earlier run out of this one.
		File.Delete(prefs);
		PlayerPrefs.FilePath = prefs;
		Scenes.Register();
		Commands person = new Commands();
		Assert.Contains("[Dialog_PlayerCountSelection]", person.Start());
		Assert.Contains("+ [Dialog_GameSelection]", person.Execute("tap Players5"));
		Assert.Contains("+ [Dialog_TankSetup]", person.Execute("tap TankGameButton"));
		person.Execute("tap Map3");
		Assert.Contains("+ [Dialog_PurchaseFullVersion]", person.Execute("tap Play"));
		person.Execute("key Escape");
		person.Execute("tap Map1");
		Assert.Contains("+   ReflectShots [ ]", person.Execute("tap ReflectShots"));
		Assert.Contains("+ scene LocalGameScene", person.Execute("tap Play"));
		Assert.Equal(TwoPlayerFunGlobal.GameType.TankFight, GARTANEX_LocalGame.GameType);
		Assert.Equal(TwoPlayerFunSettings.PlayerFunMode.Teams, GARTANEX_LocalGame.PlayMode);
		Assert.Equal(1, GARTANEX_LocalGame.MapID);
		Assert.False(GARTANEX_LocalGame.Tank_ReflectMode);
		// The default of 1 makes this fail if the option was never saved.
		Assert.Equal(0, PlayerPrefs.GetInt("Settings_Tank_ReflectShots", 1));
	}
}
