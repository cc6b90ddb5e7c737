// Stand-in for the Chartboost ads plugin (Chartboost): interstitials are cached per location and
// "shown" at once; the end of each show is raised as didFinishInterstitialEvent("close"). Counts
// the shows and records the tracked events for the tests; logs each show and its end.
using System;
using System.Collections.Generic;

public static class Chartboost
{
	/// <summary>Raised when a shown interstitial ends, with the reason ("close" here).</summary>
	public static event Action<string> didFinishInterstitialEvent;

	static readonly HashSet<string> cached = new HashSet<string>();
	/// <summary>How many interstitials were shown.</summary>
	public static int ShownInterstitials;
	/// <summary>The names of the tracked events, in order.</summary>
	public static readonly List<string> TrackedEvents = new List<string>();
	public static bool Initialized { get; private set; }

	public static void init(string appId, string appSignature, string appId2, string appSignature2, bool shouldRequestInterstitialsInFirstSession) { Initialized = true; }
	public static void cacheInterstitial(string location) { cached.Add(location ?? ""); }
	public static bool hasCachedInterstitial(string location) { return cached.Contains(location ?? ""); }
	public static void showInterstitial(string location)
	{
		if (!cached.Remove(location ?? "")) return;
		ShownInterstitials++;
		UnityEngine.Debug.Log("Chartboost: interstitial shown at " + location);
		UnityEngine.Debug.Log("Chartboost: interstitial ended (close)");
		didFinishInterstitialEvent?.Invoke("close");
	}
	public static void trackEvent(string eventName, double value, Dictionary<string, object> parameters) { TrackedEvents.Add(eventName); }

	/// <summary>Forgets the cache and the records (for the tests).</summary>
	public static void ResetTestState() { cached.Clear(); ShownInterstitials = 0; TrackedEvents.Clear(); }
}
