/*
 * Starts an offline game when its scene starts, using settings held in static fields so that they
 * persist across scene loads. The game type chooses which GARTANEX_GameCreator method runs, and
 * the mode, map and per-game options are passed through to it.
 */
using UnityEngine;

public class GARTANEX_LocalGame : Singleton<GARTANEX_LocalGame> {


    public static TwoPlayerFunSettings.PlayerFunMode PlayMode;
    public static TwoPlayerFunGlobal.GameType GameType;

	public static float Race_GripValue = 0;
	public static float Race_SpeedValue = 0;



    public static bool Soccer_BallControlMode = true;
    public static bool Tank_ReflectMode = true;
    /// <summary>
    /// Used as the tank map index and as the race track index, so it must be valid for whichever
    /// list the chosen game reads.
    /// </summary>
    public static int MapID = 4;

	void Start () {
        Application.runInBackground = false;


        OnlineSetupControl.StartMode = OnlineSetupControl.StartModeEnum.NextOfflineGame;

        switch (GameType)
        {
            case TwoPlayerFunGlobal.GameType.TankFight:
                Singleton<GARTANEX_GameCreator>.Instance.CreateLocalTankFightGame(PlayMode, MapID, Tank_ReflectMode);
                break;
            case TwoPlayerFunGlobal.GameType.Soccer:
                Singleton<GARTANEX_GameCreator>.Instance.CreateLocalSoccerGame(PlayMode, Soccer_BallControlMode);
                break;
            case TwoPlayerFunGlobal.GameType.CarRace:
                Singleton<GARTANEX_GameCreator>.Instance.CreateLocalRaceGame(PlayMode,MapID,Race_SpeedValue,Race_GripValue);
                break;
            default:
                break;
        }


    }

	void OnDestroy(){
	}
	
	// Update is called once per frame
	void Update () {
		// Advanced every frame while the local game runs; GARTANEX_Global checks this timer before
		// it shows an interstitial.
		TwoPlayerFunSettings.UpdateRateTime();
	}
}
