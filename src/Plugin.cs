using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's analytics calls, handed to Flurry. A timed event runs from startFlurryTimed until
/// endFlurryTimed with the same name.
/// </summary>
public static class Plugin {
	
	public static void sendFlurry (string eventName) {
		FlurryAndroid.logEvent(eventName, false);
	}
	
	public static void sendFlurry (string eventName, Dictionary<string, string> parameters) {
		if (parameters == null) {
			FlurryAndroid.logEvent(eventName, false);
		} else {
			FlurryAndroid.logEvent(eventName, parameters, false);
		}
	}
	
	public static void startFlurryTimed (string eventName) {
		FlurryAndroid.logEvent(eventName, true);
	}
	
	public static void endFlurryTimed (string eventName) {
		FlurryAndroid.endTimedEvent(eventName);
	}
}
