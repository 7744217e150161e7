/*
 * Static helpers and constants shared across the games: server connection settings, the game type
 * enum with string conversion, preference and product keys, analytics tracking of a game setup,
 * and one-shot sound playback that is skipped on the server.
 */
using System;
using UnityEngine;
using System.Linq;

public class TwoPlayerFunGlobal
{

	public static string MainServerAddress = "game-server.example";
	public const int MainServerPort=25001;

	public static bool ForceFullVersion=false;

	public enum GameType
	{
		TankFight,
		CarRace,
		Soccer,

		AllGame,

		None,
	};

	public const string GameSelectionLevelName = "GameSelection";

	public const string SoccerGameName = "TabletSoccerGame";
	public const string RaceGameName = "CarRaceGame";
	public const string TankGameName = "TankFightGame";

	public static string GameType2String( GameType gt )
	{
		return gt.ToString ();
	}

	public static GameType String2GameType(string str)
	{
		// Matches enum names exactly and is case-sensitive. An unknown name prints a warning and
		// returns None.
		foreach(GameType gt in Enum.GetValues(typeof(GameType)))
		{
			if(gt.ToString() == str)
				return gt;
		}

		MonoBehaviour.print("Warning " + str + " not found in GameTypes");
		return GameType.None;
	}


	public const string PlayerPrefKey_LastUUID = "LastCLientUUID";
	public const string PlayerPrefKey_Teamname = "Teamname";

	public const string SKU_FullVersion = "action424_full";
	public const string SKU_FullVersion_SO = "action424_full_sp";
	
	public const bool ShowPurchaseButton = false;

	public static void TrackGameSetup(string gamename, string setupstring, float scenetime)
	{
		// MAX 2000s because of flurry limitations

		scenetime = Mathf.Min(scenetime, 2000 );

		bool fullVersion = TwoPlayerFunSettings.GetFullVersion();

		// The category depends on the full-version flag and the action is the game name joined to
		// the current mode. The capped time is rounded up, so 12.3 becomes 13.
		ASGlobal.Instance.TrackEvent((fullVersion ? "PurchasedGames" : "FreeGames"), gamename + "_" + TwoPlayerFunSettings.Mode.ToString(), setupstring, Mathf.CeilToInt(scenetime));
	}

	public static void PlayClip( AudioClip c, Vector3 p, float volume, float pitch )
	{
		if(Network.isServer)
		{
			// dont play anywhere in the server!

			return;
		}


		float volmul = TwoPlayerFunSettings.GetVolumeMultiplier();

		if( volmul == 0)
			return;


		// Each call creates a temporary object that is destroyed after clip length / pitch, so
		// pitch 2 halves its life.
		GameObject to = new GameObject();

		AudioSource am = to.AddComponent<AudioSource>();

		to.transform.position = p;

		am.clip = c;
		am.volume = Mathf.Clamp01(volume) * volmul;
		am.pitch = pitch;

		am.Play();

		UnityEngine.Object.Destroy(to, am.clip.length / pitch);


	}

	public static void PlayClip( AudioClip c, Vector3 p, float volume )
	{
		if(Network.isServer)
		{
			// dont play anywhere in the server!
			return;
		}


		float volmul = TwoPlayerFunSettings.GetVolumeMultiplier();


		if( volmul == 0)
			return;

		GameObject kid = new GameObject("Sound "+c.name);
		
		kid.transform.position = p;
		
		AudioSource am = kid.AddComponent<AudioSource>();
		
		am.clip=c;
		
		// spatialBlend 0 plays the clip as 2D, so position does not change its volume.
		am.spatialBlend=0.0f;
		
		am.volume=Mathf.Clamp01(volume) * volmul;
		am.loop=false;
		am.Play();
		
		// The object outlives the clip by 0.3 s before it is destroyed.
		UnityEngine.Object.Destroy( kid, am.clip.length+0.3f );
	}
}
