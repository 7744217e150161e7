/*
 * Builds each game mode's scene objects from assigned prefabs, either as a network client view or
 * as a local game. CreateClientGame instantiates the mode's GUI and map, attaches the matching
 * output-sync subclass and gives it the received view ID before calling InitOnClient. The
 * CreateLocal methods instead attach or enable the mode's game logic, set its parameters and call
 * LocalStart. Each path also sets the camera's extra border margins and a setup string that
 * OnDestroy reports along with the play time. GetEffectID and CreateEffect convert between effect
 * or sound assets and their index in EffectsAndSounds, so an index can stand in for an asset.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GARTANEX_GameCreator : Singleton<GARTANEX_GameCreator> {

    //references
    public AwakeInstantiator ClientGUIElements_TankGame = null;
    public AwakeInstantiator ClientGUIElements_SoccerGame = null;
    public AwakeInstantiator ClientGUIElements_RaceGame = null;

    //Only for client
    public List<GameObject> TankFightGamePrefabs;
    public GameObject TankFightPrefab_Control = null;
    public GameObject TankFightPrefab_Tank = null;
    public GameObject TankFightPrefab_Shell = null;

    public GameObject SoccerGamePrefab_Field_BigGoals = null;
    public GameObject SoccerGamePrefab_Field_SmallGoals = null;
    public GameObject SoccerGamePrefab_Player = null;
    public GameObject SoccerGamePrefab_Ball = null;
    public GameObject SoccerGamePrefab_BallSmall = null;
    public GameObject SoccerGamePrefab_Control = null;

    public List<GameObject> RaceGamePrefab_Tracks;
    public GameObject RaceGamePrefab_Car = null;
    public GameObject RaceGamePrefab_Controls = null;
	public GameObject RaceGamePrefab_PositionMarker = null;
	//like sfx and particle effects
	public AudioClip RaceGameClip_Audience = null;
	public List<UnityEngine.Object> EffectsAndSounds = new List<UnityEngine.Object>();
	string trackgamesetup = System.String.Empty;

	/// <summary>
	/// Linear search by reference; returns the index that CreateEffect expects, or -1 when the
	/// asset is not in the list.
	/// </summary>
	public int GetEffectID(UnityEngine.Object prefab)
	{		
		for (int a = 0; a < EffectsAndSounds.Count; a++)
			if (prefab == EffectsAndSounds[a])
			return a;
		
		MonoBehaviour.print("Could not find Effect Prefab " + prefab.name);
		return -1;
	}

	/// <summary>
	/// Audio clips play at pos with scalevolume as the volume; GameObjects are spawned there,
	/// scaled uniformly by scalevolume and destroyed after ttl seconds. Other asset types do
	/// nothing. effectid must be a valid index.
	/// </summary>
	public void CreateEffect(int effectid, Vector3 pos, float scalevolume, float pitch, float ttl)
	{		
		UnityEngine.Object obj = EffectsAndSounds[effectid];
		if (obj is AudioClip)
		{
			// A pitch of exactly 1 uses the overload without a pitch argument.
			if (pitch == 1)
			TwoPlayerFunGlobal.PlayClip(obj as AudioClip, pos, scalevolume);
			else
			TwoPlayerFunGlobal.PlayClip(obj as AudioClip, pos, scalevolume,pitch);
		}
		else
		if (obj is GameObject)
		{
			GameObject go = (GameObject)Instantiate(EffectsAndSounds[effectid], pos, Quaternion.identity);
			go.transform.localScale = Vector3.one * scalevolume;
			Destroy(go, ttl);
		}
	}

	public void OnDestroy()
	{
		//track the map being played
		string str = "Online:"+ !OnlineSetupControl.IsOfflineGame + "_Game:"+OnlineSetupControl.GameTypeChoosen.ToString()+"_Player:"+OnlineSetupControl.PlayerCount;
		// Reports the seconds since the scene loaded, rounded, labelled with the setup string last
		// set by a Create method; the label is empty if none ran.
		ASGlobal.Instance.TrackEvent("Playtimes",str,trackgamesetup,Mathf.RoundToInt(Time.timeSinceLevelLoad));
	}

    public void CreateClientGame(TwoPlayerFunGlobal.GameType gametype, int totalplayers, int mapid, float gamerotation, NetworkViewID recvnvid, bool reliable)
    {

        // Stays null only on the default branch, which returns before ou is used.
        A42Game_OuputSync ou = null;
        switch (gametype)
        {
            case TwoPlayerFunGlobal.GameType.TankFight:

			//track the map being played
			
			trackgamesetup = "Map:"+mapid;

                Instantiate(ClientGUIElements_TankGame);
                // mapid indexes TankFightGamePrefabs directly and must be in range.
                GameObject go = Instantiate(TankFightGamePrefabs[mapid]);
                Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.2f;
                Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.33f;
                ou = (A42Game_OuputSync)go.AddComponent<TankFight_OutputSync>();

                break;
            case TwoPlayerFunGlobal.GameType.Soccer:
                Instantiate(ClientGUIElements_SoccerGame);
                // Client soccer fields always use small goals at the origin, with the rotation
                // sent by the server.
                GameObject gogame = CreateSoccerField(totalplayers, Vector3.zero, false, gamerotation);
                Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.2f;
                Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.33f;
                ou = (A42Game_OuputSync)gogame.AddComponent<Soccer_OutputSync>();
                break;
            case TwoPlayerFunGlobal.GameType.CarRace:
			//track the map being played
			
			trackgamesetup = "Track:"+mapid;
                Instantiate(ClientGUIElements_RaceGame);
                GameObject gotrack = Instantiate(RaceGamePrefab_Tracks[mapid]);
                // Track prefabs carry a RaceGame component for local play; it is removed here so
                // the client copy is driven by the sync component instead.
                RaceGame rgdestroy = gotrack.GetComponent<RaceGame>();
                if (rgdestroy != null) Destroy(rgdestroy);
                ou = (A42Game_OuputSync)gotrack.AddComponent<RaceGame_OutputSync>();

                break;
            default:
                MonoBehaviour.print(string.Empty + gametype + " not supported");
                return;
        }

        // NVID must be set before InitOnClient, which copies it into the NetworkView.
        ou.NVID = recvnvid;
        ou.InitOnClient(reliable);

    }
    public void CreateLocalTankFightGame(TwoPlayerFunSettings.PlayerFunMode mode, int mapid, bool reflectmode)
    {

        //GUI
        Instantiate(ClientGUIElements_TankGame);
        //Game Map
        GameObject go = Instantiate(TankFightGamePrefabs[mapid]);
        TankFightGame tg = go.AddComponent<TankFightGame>();
        //parameters
        tg.PlayerMode = mode;
        tg.TankPrefab = TankFightPrefab_Tank;
        tg.PointLimit = 5;      
        tg.RecflectShots = reflectmode;  

        // Three- and four-player modes play without rounds; the tracking string below records this
        // as team true.
        tg.HasRounds = !(mode == TwoPlayerFunSettings.PlayerFunMode.Three || mode == TwoPlayerFunSettings.PlayerFunMode.Four);
        tg.ControlPrefab = TankFightPrefab_Control;
		//track the map being played
		
		trackgamesetup = "Map:"+mapid+"_reflect"+reflectmode+"_team"+!tg.HasRounds;
        Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.2f;
        Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.22f;
        tg.LocalStart();
    }
    /// <summary>
    /// Instantiates the chosen field rotated about z and enlarges it according to the player count.
    /// The polygon points of every FSShapeComponent below it are multiplied by the same factor, so
    /// the shape data grows with the visible field.
    /// </summary>
    GameObject CreateSoccerField(int totalplayers, Vector3 gamepos, bool biggoals, float rotation)
    {
        GameObject toinstantiate;
        Quaternion rot = Quaternion.identity;
        if (biggoals)
        {
            toinstantiate = SoccerGamePrefab_Field_BigGoals;
        }
        else
        {
            toinstantiate = SoccerGamePrefab_Field_SmallGoals;
        }
        rot = Quaternion.Euler(0, 0, rotation);
        GameObject go = Instantiate(toinstantiate, gamepos, rot);
        //scale according to amount of players
        float scale = 1.2f + Mathf.Sqrt(totalplayers * 0.5f) * 0.5f;
        go.transform.localScale *= scale;
        FSShapeComponent[] shapes = go.GetComponentsInChildren<FSShapeComponent>();
        Vector2 vertex;
        for (int a = 0; a < shapes.Length; a++)
        {
            for (int b = 0; b < shapes[a].PolygonCoordinates.Length; b++)
            {
                vertex = shapes[a].PolygonCoordinates[b];
                vertex *= scale;
                // Vector2 is a struct, so the scaled copy has to be written back into the array.
                shapes[a].PolygonCoordinates[b] = vertex;
            }
        }

        return go;
    }

    public void CreateLocalSoccerGame(TwoPlayerFunSettings.PlayerFunMode mode, bool ballcontrolmode)
    {

        //GUI
        Instantiate(ClientGUIElements_SoccerGame);
        //Game Map

        bool biggoals = !ballcontrolmode;

        // Two-player mode is versus: it uses a 2-player field turned 90 degrees, and the game runs
        // with PlayerFunMode.One. Other modes use an unrotated 4-player field.
        bool versus = mode == TwoPlayerFunSettings.PlayerFunMode.Two;

        GameObject go = CreateSoccerField((!versus ? 4 : 2), Vector3.zero, biggoals, !versus ? 0 : 90);

        SoccerGame sg = go.AddComponent<SoccerGame>();
        sg.StickyBallMode = ballcontrolmode;
        //parameters
        Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.2f;
        Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.3f;
        sg.SoccerPlayerPrefab = SoccerGamePrefab_Player;
        sg.ControlPrefab = SoccerGamePrefab_Control;
        sg.PlayerMode = versus ? TwoPlayerFunSettings.PlayerFunMode.One : mode;
        sg.PointsLimit = 5;
		trackgamesetup = "Ballcontrol:"+ballcontrolmode;
        sg.LocalStart();
    }

    public void CreateLocalRaceGame(TwoPlayerFunSettings.PlayerFunMode mode, int trackid, float speedvalue, float gripvalue)
    {

        //GUI
        Instantiate(ClientGUIElements_RaceGame);
        //Game Map
        GameObject go = Instantiate(RaceGamePrefab_Tracks[trackid]);
        RaceGame rg = go.GetComponent<RaceGame>();
        // Local play uses the RaceGame already on the prefab and enables it explicitly; the client
        // path removes it instead.
        rg.enabled = true;
        rg.SpeedValue = speedvalue;
        rg.GripValue = gripvalue;

        //parameters
        Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.2f;
        Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.22f;
		
		// The format "#.##" keeps at most two decimals and drops the leading zero, so 0.5 becomes
		// ".5" and 0 becomes an empty string.
		trackgamesetup = "Map:"+trackid+"_s:"+speedvalue.ToString("#.##") + "_g:" + gripvalue.ToString("#.##");
        // One-player mode widens the x margin; other modes widen y instead, overriding the 0.22
        // set above.
        if (mode == TwoPlayerFunSettings.PlayerFunMode.One)
        {
            Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.x = 0.35f;
        }
        else
        {
            Singleton<TwoPlayerFunCamera>.Instance.ExtraBorderDist.y = 0.35f;
        }
        rg.PlayerMode = mode;
        rg.LocalStart();

    }







}
