using System;
using UnityEngine;

// Game-wide settings and counters, kept in PlayerPrefs. The full version is only held in memory:
// it is set again from the store's purchases on every start.
public class TwoPlayerFunSettings
{
	public enum PlayerFunMode
	{
		One,
		Two,
		Three,
		Four,
		Teams
	}

	public static PlayerFunMode Mode = PlayerFunMode.Two;

	// Seconds of play before the rating dialog is first offered.
	const float FirstRateTime = 2000f;

	static readonly string[] playerNames = { "Red", "Blue", "Green", "Yellow" };
	static readonly Color[] playerColors = { Color.red, Color.blue, Color.green, Color.yellow };

	static bool fullVersion;
	static float lastRateUpdate = -1f;
	static float lastSpecialOfferUpdate = -1f;

	public static bool GetFullVersion()
	{
		return TwoPlayerFunGlobal.ForceFullVersion || fullVersion;
	}

	// Returns true when the value changed. specialOffer tells which SKU was bought; both unlock
	// the same.
	public static bool SetFullVersion(bool specialOffer, bool value)
	{
		bool changed = fullVersion != value;
		fullVersion = value;
		return changed;
	}

	public static void SetVolume(float volume)
	{
		MyPlayerPrefs.SetFloat("Volume", volume);
	}

	public static float GetVolumeMultiplier()
	{
		return MyPlayerPrefs.GetFloat("Volume", 1f);
	}

	public static bool GetSoundOn()
	{
		return GetVolumeMultiplier() > 0f;
	}

	// Seconds left until the rating dialog; below 0 it is due. Once rating is done it never
	// comes due again.
	public static float GetRateTimer()
	{
		if(IsRatingDone())
			return float.MaxValue;
		return MyPlayerPrefs.GetFloat("RateTimer", FirstRateTime);
	}

	public static void ResetRateTimer(float seconds)
	{
		MyPlayerPrefs.SetFloat("RateTimer", seconds);
	}

	// Several scripts call this each frame; real time since the last call is counted once.
	public static void UpdateRateTime()
	{
		float now = Time.realtimeSinceStartup;
		if(lastRateUpdate >= 0f && now > lastRateUpdate && !IsRatingDone())
			ResetRateTimer(GetRateTimer() - (now - lastRateUpdate));
		lastRateUpdate = now;
	}

	public static void SetRatingDone()
	{
		MyPlayerPrefs.SetInt("RatingDone", 1);
	}

	public static bool IsRatingDone()
	{
		return MyPlayerPrefs.GetInt("RatingDone") == 1;
	}

	// Counts the days on which the game was started.
	public static void UpdateStartDayCount()
	{
		string today = DateTime.Now.ToString("yyyy-MM-dd");
		if(MyPlayerPrefs.GetString("LastStartDay") != today)
		{
			MyPlayerPrefs.SetString("LastStartDay", today);
			MyPlayerPrefs.SetInt("StartDays", GetStartDays() + 1);
		}
	}

	public static int GetStartDays()
	{
		return MyPlayerPrefs.GetInt("StartDays");
	}

	public static void ResetStartDayCounter()
	{
		MyPlayerPrefs.SetInt("StartDays", 0);
	}

	public static float GetSpecialOfferTimer()
	{
		return MyPlayerPrefs.GetFloat("SpecialOfferTimer");
	}

	public static void ResetSpecialOfferTimer()
	{
		MyPlayerPrefs.SetFloat("SpecialOfferTimer", 0f);
	}

	public static void UpdateSpecialOfferTime()
	{
		float now = Time.realtimeSinceStartup;
		if(lastSpecialOfferUpdate >= 0f && now > lastSpecialOfferUpdate)
			MyPlayerPrefs.SetFloat("SpecialOfferTimer", GetSpecialOfferTimer() + now - lastSpecialOfferUpdate);
		lastSpecialOfferUpdate = now;
	}

	public static void IncSpecialOfferCounter()
	{
		MyPlayerPrefs.SetInt("SpecialOfferCount", GetSpecialOfferCount() + 1);
	}

	public static int GetSpecialOfferCount()
	{
		return MyPlayerPrefs.GetInt("SpecialOfferCount");
	}

	public static string GetPlayerName(int id)
	{
		return playerNames[id];
	}

	public static Color GetPlayerColor(int id)
	{
		return playerColors[id];
	}

	public static string GetTeamName(int teamId)
	{
		return playerNames[teamId];
	}

	public static Color GetTeamColor(int teamId)
	{
		return playerColors[teamId];
	}

	// Tells team mates apart: the first is white, the last black.
	public static Color GetTeamPlayerColor(int playerId, int teamLength)
	{
		return Color.Lerp(Color.white, Color.black, (float)playerId / (teamLength - 1));
	}

	public static string GetPFListIdentifier(string key, string defaultId)
	{
		return MyPlayerPrefs.GetString(key, defaultId);
	}

	public static void SetPFListIdentifier(string key, string id)
	{
		MyPlayerPrefs.SetString(key, id);
	}

	public static bool GetCheckBox(string key, bool defaultValue)
	{
		return MyPlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	public static void SetCheckBox(string key, bool value)
	{
		MyPlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static int LoadPlayerFunPopupValue(string listName, int defaultValue)
	{
		return MyPlayerPrefs.GetInt(listName, defaultValue);
	}

	public static void SavePlayerFunPopupValue(string listName, int value)
	{
		MyPlayerPrefs.SetInt(listName, value);
	}
}
