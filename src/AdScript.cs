/*
 * Gates, shows and tracks Chartboost interstitial ads for one location. setAdLocation sets the
 * location and pre-caches an ad. Both okToShow methods refuse when the saved "pur" value is
 * positive, and otherwise request caching. showAd displays only an already cached ad and saves the
 * show time under "tas", which Awake reloads for the cooldown check. While enabled, the finish
 * handler logs how the ad ended and caches the next one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdScript : MonoBehaviour {

	void OnEnable () {
		Chartboost.didFinishInterstitialEvent += didFinishInterstitialEvent;
	}
	void OnDisable () {
		Chartboost.didFinishInterstitialEvent -= didFinishInterstitialEvent;
	}
	/// <summary>
	/// Chartboost raises this when an interstitial ends. Dismiss, close and click are logged with
	/// the current location to Flurry and Chartboost; other reasons are not logged. It always
	/// re-caches so the next show has an ad ready.
	/// </summary>
	void didFinishInterstitialEvent(string reason){
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("Location", adLocation);

		Dictionary<string, object> analyticsParams = new Dictionary<string, object>();
		analyticsParams.Add("Location",adLocation.ToString()); 

		if(reason == "dismiss"){
			Plugin.sendFlurry("Ad_Interstitial_Dismiss", dict);
			Chartboost.trackEvent("Ad_Interstitial_Dismiss", 0d, analyticsParams);
		}else if (reason == "close"){
			Plugin.sendFlurry("Ad_Interstitial_Close", dict);
			Chartboost.trackEvent("Ad_Interstitial_Close", 0d, analyticsParams);
		}else if (reason == "click"){
			Plugin.sendFlurry("Ad_Interstitial_Click", dict);
			Chartboost.trackEvent("Ad_Interstitial_Click", 0d, analyticsParams);
		}
		Chartboost.cacheInterstitial(adLocation);
	}

	void Awake(){
		// A missing save gives 0, which okToShowAd treats as never shown, so an ad is allowed at
		// once.
		timeAdShown = ES2.Exists("tas") ? ES2.Load<double>("tas") : 0;
	}

	double timeAdShown;
	public bool adOpened;

	/// <summary>
	/// Stays empty until setAdLocation runs, and caching and showing use whatever value is current.
	/// </summary>
	string adLocation = string.Empty;

	public void setAdLocation(string _scene){
		adLocation = _scene;
		Chartboost.cacheInterstitial(adLocation);
	}

	public bool okToShowAd(bool checkTime){
		int coins = ES2.Exists("pur") ? ES2.Load<int>("pur") : 0;
		if (coins > 0) {
			return false;
		}

		if (checkTime) {
			DateTime t= DateTime.UtcNow;
			double timestamp = ConvertToTimestamp(t);
			// Example: with TIME_BETWEEN_ADS 300 and a last show at 1000 s, a time of 1250 s gives
			// 250 and returns false until 1300 s.
			if (timeAdShown == 0 || (timestamp - timeAdShown >= GlobalVars.TIME_BETWEEN_ADS)) {
				// Returns true even when nothing is cached yet, since caching is only requested,
				// so showAd may still return false.
				if(!Chartboost.hasCachedInterstitial (adLocation)){
					Chartboost.cacheInterstitial (adLocation);
				}
				return true;
			}
		} else {
			if(!Chartboost.hasCachedInterstitial (adLocation)){
				Chartboost.cacheInterstitial (adLocation);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Uses the same "pur" check as okToShowAd but applies no cooldown.
	/// </summary>
	public bool okToShowMultiplayerAd(){
		int coins = ES2.Exists("pur") ? ES2.Load<int>("pur") : 0;
		
		if (coins > 0) {
			return false;
		}

		if (!Chartboost.hasCachedInterstitial (adLocation)) {
			Chartboost.cacheInterstitial (adLocation);
		}
		return true;
	}

	public bool showAd(){
		if (Chartboost.hasCachedInterstitial (adLocation)) {
			adOpened = true;
			Plugin.sendFlurry("Ad_Interstitial_Show", null);
			Chartboost.trackEvent("Ad_Interstitial_Show", 0d, (Dictionary<string, object>)null);
			Chartboost.showInterstitial(adLocation);

			DateTime t= DateTime.UtcNow;
			double timestamp = ConvertToTimestamp(t);
			// Saving the time keeps the cooldown across app restarts.
			ES2.Save(timestamp, "tas");
			timeAdShown = timestamp;

			return true;
		}
		return false;
	}

	double ConvertToTimestamp(DateTime value)
	{
		//create Timespan by subtracting the value provided from
		//the Unix Epoch
		TimeSpan span = (value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());
		
		//return the total seconds
		return (double)span.TotalSeconds;
	}
}
