// Stand-in for Prime31's Flurry plugin for Android (FlurryAndroid): sends nothing, records each
// logged event with its parameters so the tests can read them, and logs each event's name.
using System.Collections.Generic;

public static class FlurryAndroid
{
	/// <summary>Every logged event in order: its name and its parameters (null when none).</summary>
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();
	/// <summary>The names of the timed events ended, in order.</summary>
	public static readonly List<string> EndedTimedEvents = new List<string>();
	public static string ApiKey { get; private set; }

	public static void onStartSession(string apiKey, bool initializeInMainThread, bool enableTestAds) { ApiKey = apiKey; }
	public static void logEvent(string eventName, bool isTimed) { logEvent(eventName, null, isTimed); }
	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, parameters));
		UnityEngine.Debug.Log("Flurry: event " + eventName);
	}
	public static void endTimedEvent(string eventName) { EndedTimedEvents.Add(eventName); }
}
