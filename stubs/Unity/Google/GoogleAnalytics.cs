// Stand-in for the Google Analytics plug-in's GoogleAnalyticsV4 and hit builders (not the real plug-in): logs each call, sends nothing.
using UnityEngine;

public class EventHitBuilder
{
	string category, action, label;
	long value;

	public EventHitBuilder SetEventCategory(string c) { category = c; return this; }
	public EventHitBuilder SetEventAction(string a) { action = a; return this; }
	public EventHitBuilder SetEventLabel(string l) { label = l; return this; }
	public EventHitBuilder SetEventValue(long v) { value = v; return this; }

	public override string ToString()
	{
		return category + "/" + action + "/" + label + "/" + value;
	}
}

public class AppViewHitBuilder
{
	string screenName;

	public AppViewHitBuilder SetScreenName(string name) { screenName = name; return this; }

	public override string ToString()
	{
		return screenName;
	}
}

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public void StartSession() { Debug.Log("[Analytics] StartSession"); }
	public void StopSession() { Debug.Log("[Analytics] StopSession"); }
	public void LogEvent(EventHitBuilder hit) { Debug.Log("[Analytics] Event " + hit); }
	public void LogScreen(AppViewHitBuilder hit) { Debug.Log("[Analytics] Screen " + hit); }
}
