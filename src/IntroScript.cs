/*
 * Runs at the start of the intro scene. Awake prepares the ES2 save store, rebuilds the stored
 * level from the stat total when the save has no version key, and writes defaults for missing
 * keys. It then maps the real and usable screen size to a device id, art prefixes and UI heights,
 * saves them, swaps in matching atlases and fonts, and starts the SDKs. Start plays the black
 * fade. introFaded starts fadeWait, which either shows the language picker or goes straight to
 * switchScene, which loads the main menu after a further pause. langFound, set in Awake, decides
 * between those two paths.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class IntroScript : MonoBehaviour
{
	
	// scene objects
	
	public GameObject GroupLanguageSelection;
	/// <summary>
	/// Awake uses the atlases, fonts and UIRootObject directly, so they must be assigned before it
	/// runs.
	/// </summary>
	public GameObject txtLoading;
	public GameObject txtIntro;
	public GameObject UIRootObject;
	public UIAtlas RefUIAtlas1;
	public UIAtlas RefFontAtlas1;
	public UIFont RefSignika1;
	public UIFont RefSignika2;
	public TweenAlpha tweenBlack; 
	public TweenAlpha tweenName; 
	
	/// <summary>
	/// These point at the UIAtlas components on the two reference atlas objects. Awake sets each
	/// one's replacement to the atlas that matches the chosen prefix.
	/// </summary>
	private UIAtlas uiAtlas1;
	private UIAtlas fontAtlas1;
	
	/// <summary>
	/// Set in Awake when a saved "lang" key exists. fadeWait reads it to skip the language picker.
	/// </summary>
	private bool langFound = false;
	
	
	
	
	// --------------------------
	
	public void Awake ()
	{           
		// Starts from Unity's reported size, then prefers DisplayMetricsAndroid's real pixel size
		// whenever that value is positive. The two can differ, and several branches below compare
		// them to choose a closer device entry.
		int width = Screen.width;
		int height = Screen.height;
		
		if (DisplayMetricsAndroid.RealWidthPixels > 0) {
			width = DisplayMetricsAndroid.RealWidthPixels;
		} else {
			width = Screen.width;
		}

		if (DisplayMetricsAndroid.RealHeightPixels > 0) {
			height = DisplayMetricsAndroid.RealHeightPixels;
		} else {
			height = Screen.height;
		}

		// do any checks or transformation of ES2 here
		ES2GlobalSettings.defaultSaveLocation = ES2Settings.SaveLocation.File;
		// These global defaults apply to every later ES2 call, so they are set before the first
		// Exists check.
		ES2GlobalSettings.defaultEncryptionPassword = "ENCRYPTION_PASSWORD_PLACEHOLDER";			
		
		
		
		// set global saves or create complete saves
		if (ES2.Exists("ver") == false) {			
			// Reached only when "ver" was missing, meaning the save has never run this startup
			// path. The stored total and level are rebuilt only here, while GAME_VERSION is
			// written on every run.
			ES2.Save (GlobalVars.GAME_VERSION, "ver");
			
			
			// double check for level set			
			float gPM2Total = ES2.Exists("stats1PM2Total") ? ES2.Load<float>("stats1PM2Total") : 0;
			// The total is read as a float and rewritten as ulong. A positive value goes through
			// Convert.ToUInt64, which rounds to the nearest whole number; zero or a negative value
			// becomes 0, which avoids the exception Convert throws for negatives. The key is
			// deleted first so the ulong value replaces the float.
			ulong newgPM2Total = 0;
			if (gPM2Total > 0) {
				newgPM2Total = Convert.ToUInt64(gPM2Total);
			}
			ES2.Delete("stats1PM2Total");
			ES2.Save(newgPM2Total, "stats1PM2Total");
			
			ulong stats1PM2Total = ES2.Load<ulong>("stats1PM2Total");		
			int currentLevel = 0;
			// LEVEL_LIMITS ascends, so the last index whose limit the total reaches is the highest
			// level earned.
			for (int i=0; i<=GlobalVars.MAX_LEVEL; i++) {
				if (stats1PM2Total >= GlobalVars.LEVEL_LIMITS[i]) {
					currentLevel = i;
				}
			}
			// On this path the multiplier is saved equal to the level.
			ES2.Save(currentLevel, "generalLevel");
			ES2.Save(currentLevel, "generalMultiplier");
			
			// Keys missing from the save count as 0.
			int lastMissionSet = ES2.Exists("lastMissionSet") ? ES2.Load<int>("lastMissionSet") : 0;
			float mission28 = ES2.Exists("mission28") ? ES2.Load<float>("mission28") : 0;
			float mission29 = ES2.Exists("mission29") ? ES2.Load<float>("mission29") : 0;
			float mission30 = ES2.Exists("mission30") ? ES2.Load<float>("mission30") : 0;
			// && binds tighter than ||. Mission set 10 is stored either when missions 28, 29 and
			// 30 all hold positive values, or when the level is above 1 and no mission set is
			// recorded. In the first case it overwrites any stored set.
			if (mission28 > 0 && mission29 > 0 && mission30 > 0 || currentLevel > 1 && lastMissionSet == 0) {
				ES2.Save(10, "lastMissionSet");
			}
			
		} else { // not first boot
			// check if not first time boot
			ES2.Save (GlobalVars.GAME_VERSION, "ver");			
		}
		
		// Each default below is written only if its key is missing, so existing progress and
		// settings survive. On the migration path, level and multiplier already exist and keep
		// their computed values.
		if (ES2.Exists("generalGems") == false) {			
			ES2.Save (GlobalVars.STARTING_GEMS, "generalGems");
		}
		
		if (ES2.Exists("generalMultiplier") == false) {						
			ES2.Save(GlobalVars.STARTING_MULTIPLIER, "generalMultiplier");
		}
		
		if (ES2.Exists("generalLevel") == false) {						
			ES2.Save(GlobalVars.STARTING_LEVEL, "generalLevel");
		}
				
		if (ES2.Exists("stats1PM2Total") == false) {									
			float stats1PM2Total = 0f;
			ES2.Save(stats1PM2Total, "stats1PM2Total");
		}
		
		if (ES2.Exists("lastMissionSet") == false) {									
			ES2.Save(0, "lastMissionSet");
		}
		if (ES2.Exists("generalVolumeFX") == false) {									
			ES2.Save(1f, "generalVolumeFX");
		}
		if (ES2.Exists("generalVolumeMusic") == false) {									
			ES2.Save(1f, "generalVolumeMusic");
		}
				
		// A saved language is applied at once and sets langFound, so the picker is skipped later.
		if (ES2.Exists("lang")) {						
			langFound = true;
			Localization.instance.currentLanguage = ES2.Load<string>("lang");
		}	
								
		// "boot" is written as 1 on every start. "firstBoot" is only created once and is not
		// changed here afterwards.
		ES2.Save (1, "boot");
		
		
		if (ES2.Exists("firstBoot") == false) {			
			ES2.Save (1, "firstBoot");
		}
		
		Screen.fullScreen = true;
		
		// record for offline mode
		if (ES2.Exists("generalRecord") == false) {			
			ES2.Save (0, "generalRecord");
		}
		
		if (ES2.Exists("generalRenewAmulets") == false) {			
			ES2.Save (1, "generalRenewAmulets");
		}	
		
		
		
		
		uiAtlas1 = RefUIAtlas1.GetComponent<UIAtlas>();
		fontAtlas1 = RefFontAtlas1.GetComponent<UIAtlas>();
				
		// device detector and atlas replacement commands
		int DEVICE_TYPE = 0;
		// These defaults stay when no branch matches: DEVICE_TYPE 0, prefix SD, the current tk2d
		// platform, UI height 480, multiplayer height 568 and zoom 1. Every branch up to 1536 wide
		// needs an exact width and height pair, so any unlisted size in that range falls through
		// to these.
		string replacementPrefix = "SD";
		// Read here so that, when no device matches, writing tk2dSystem.CurrentPlatform below
		// leaves the platform unchanged.
		string tk2dPrefix = tk2dSystem.CurrentPlatform;
		int manualHeight = 480;
		int MPmanualHeight = 568;
		float MPzoom = 1f;
		
		
		
		// The first matching pair wins. Each branch sets the device id, the UI prefix (SD, HD or
		// UD), the tk2d folder (1x, 2x or 4x), the UI root height and the two multiplayer values.
		if (width == 320 && height == 480) {
			DEVICE_TYPE = (int)GlobalVars.Device.android320x480;
			replacementPrefix = "SD";
			tk2dPrefix = "1x";
			// This branch and 240x320 use 1x tk2d art and zoom 0.44, the smallest zoom in the
			// table.
			manualHeight = 480;
			MPzoom = 0.44f;
			MPmanualHeight = 480;
		}		
		else if (width == 240 && height == 320) {
			DEVICE_TYPE = (int)GlobalVars.Device.android240x320;
			replacementPrefix = "SD";
			tk2dPrefix = "1x";
			manualHeight = 474;
			MPzoom = 0.44f;
			MPmanualHeight = 480;
		}
		else if (width == 640 && height == 960) {
			// UI height 480 on a 960-pixel-high screen gives exactly 2 pixels per UI unit
			// vertically: 960 / 480 = 2.
			DEVICE_TYPE = (int)GlobalVars.Device.android640x960;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 480;
			MPzoom = 0.9f;
			MPmanualHeight = 480;
		}
		else if (width == 480 && height == 728) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x728;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 486;
			MPzoom = 0.68f;
			MPmanualHeight = 568;
		}
		else if (width == 480 && height == 752) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x752;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 502;
			MPzoom = 0.68f;
			MPmanualHeight = 568;
		}
		else if (width == 480 && height == 764) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x764;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 510;
			MPzoom = 0.68f;
			MPmanualHeight = 568;
		}
		else if (width == 480 && height == 765) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x765;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 510;
			MPzoom = 0.68f;
			MPmanualHeight = 568;
		}
		else if (width == 480 && height == 782) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x782;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 521;
			MPzoom = 0.7f;
			MPmanualHeight = 568;
		}
		else if (width == 480 && height == 800) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x800;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 534;
			MPzoom = 0.68f;
			MPmanualHeight = 568;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 728) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android480x728;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 486;
					MPzoom = 0.68f;
					MPmanualHeight = 568;			
				} 
				else if (Screen.height == 752) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android480x752;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 502;
					MPzoom = 0.68f;
					MPmanualHeight = 568;			
				}
				else if (Screen.height == 764) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android480x764;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 510;
					MPzoom = 0.68f;
					MPmanualHeight = 568;			
				}			
				else if (Screen.height == 765) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android480x765;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 510;
					MPzoom = 0.68f;
					MPmanualHeight = 568;			
				}
				else if (Screen.height == 782) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android480x782;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 521;
					MPzoom = 0.7f;
					MPmanualHeight = 568;			
				}
			}
		}
		else if (width == 480 && height == 854) {
			DEVICE_TYPE = (int)GlobalVars.Device.android480x854;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			// Height 568 on 854 pixels gives about 1.5 pixels per UI unit.
			manualHeight = 568;
			MPzoom = 0.68f;
			MPmanualHeight = 568;
		}		
		
		else if (width == 540 && height == 888) {
			DEVICE_TYPE = (int)GlobalVars.Device.android540x888;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 526;
			MPmanualHeight = 568;
			MPzoom = 0.78f;
		}
		else if (width == 540 && height == 960) {
			DEVICE_TYPE = (int)GlobalVars.Device.android540x960;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 568;
			MPmanualHeight = 568;
			MPzoom = 0.78f;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 888) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android540x888;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 526;
					MPmanualHeight = 568;
					MPzoom = 0.78f;			
				} 
			}
		}
		else if (width == 600 && height == 764) {
			DEVICE_TYPE = (int)GlobalVars.Device.android600x764;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 478;
			MPmanualHeight = 568;
			MPzoom = 0.85f;
		}
		else if (width == 600 && height == 960) {
			DEVICE_TYPE = (int)GlobalVars.Device.android600x960;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 512;
			MPmanualHeight = 568;
			MPzoom = 0.85f;
		}
		else if (width == 600 && height == 976) {
			DEVICE_TYPE = (int)GlobalVars.Device.android600x976;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 520;
			MPmanualHeight = 568;
			MPzoom = 0.85f;
		}
		else if (width == 600 && height == 988) {
			DEVICE_TYPE = (int)GlobalVars.Device.android600x988;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 527;
			MPmanualHeight = 568;
			MPzoom = 0.85f;
		}
		else if (width == 600 && height == 1018) {
			DEVICE_TYPE = (int)GlobalVars.Device.android600x1018;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 546;
			MPmanualHeight = 568;
			MPzoom = 0.88f;
		}
		else if (width == 600 && height == 1024) {
			DEVICE_TYPE = (int)GlobalVars.Device.android600x1024;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 546;
			MPmanualHeight = 568;
			MPzoom = 0.85f;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 976) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android600x976;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 520;
					MPmanualHeight = 568;
					MPzoom = 0.85f;			
				} 
			}
		}
		else if (width == 720 && height == 1184) {
			DEVICE_TYPE = (int)GlobalVars.Device.android720x1184;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 526;
			MPzoom = 1.03f;
			MPmanualHeight = 600;
		}
		else if (width == 720 && height == 1200) {
			DEVICE_TYPE = (int)GlobalVars.Device.android720x1200;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 532;
			MPzoom = 1.03f;
			MPmanualHeight = 600;
		}
		else if (width == 720 && height == 1208) {
			DEVICE_TYPE = (int)GlobalVars.Device.android720x1208;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 536;
			MPzoom = 1.03f;
			MPmanualHeight = 600;
		}
		else if (width == 720 && height == 1210) {
			DEVICE_TYPE = (int)GlobalVars.Device.android720x1210;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 536;
			MPzoom = 1.03f;
			MPmanualHeight = 600;
		}
		else if (width == 720 && height == 1232) {
			DEVICE_TYPE = (int)GlobalVars.Device.android720x1232;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 546;
			MPzoom = 1.03f;
			MPmanualHeight = 600;
		}
		else if (width == 720 && height == 1280) {
			DEVICE_TYPE = (int)GlobalVars.Device.android720x1280;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 568;
			MPzoom = 1.03f;
			MPmanualHeight = 600;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 1184) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android720x1184;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 526;
					MPzoom = 1.03f;
					MPmanualHeight = 600;			
				} 
				else if (Screen.height == 1208) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android720x1208;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					// Scales 568 by the usable height with integer division: 568 * 1208 = 686144,
					// and 686144 / 1280 truncates to 536, the same as the 720x1208 branch.
					manualHeight = (568*1208) / 1280;
					MPzoom = 1.03f;
					MPmanualHeight = 600;			
				} 
				else if (Screen.height == 1202) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android720x1200;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = (568*1200) / 1280;
					MPzoom = 1.03f;
					MPmanualHeight = 600;			
				} 
			}
		}
		else if (width == 1080 && height == 1824) {
			// Every branch 1080 pixels wide or wider uses UD and 4x.
			DEVICE_TYPE = (int)GlobalVars.Device.android1080x1824;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 539;
			MPzoom = 1.5f;
			MPmanualHeight = 526;
		}
		else if (width == 1080 && height == 1776) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1080x1776;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 526;
			MPzoom = 1.55f;
			MPmanualHeight = 526;
		}
		else if (width == 1080 && height == 1848) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1080x1848;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 546;
			MPzoom = 1.55f;
			MPmanualHeight = 526;
		}
		else if (width == 1080 && height == 1920) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1080x1920;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 567;
			MPmanualHeight = 567;
			MPzoom = 1.55f;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 1776) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android1080x1776;
					replacementPrefix = "UD";
					tk2dPrefix = "4x";
					manualHeight = 526;
					MPzoom = 1.55f;
					MPmanualHeight = 526;			
				} 
				else if (Screen.height == 1824) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android1080x1824;
					replacementPrefix = "UD";
					tk2dPrefix = "4x";
					manualHeight = 539;
					MPzoom = 1.5f;
					MPmanualHeight = 526;			
				} 
			}
		}
		else if (width == 1200 && height == 1824) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1200x1824;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 486;
			MPzoom = 1.7f;
			MPmanualHeight = 486;
		}
		else if (width == 1200 && height == 1848) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1200x1848;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 492;
			MPzoom = 1.7f;
			MPmanualHeight = 492;
		}
		else if (width == 1200 && height == 1839) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1200x1839;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 490;
			MPzoom = 1.7f;
			MPmanualHeight = 486;
		}
		else if (width == 1200 && height == 1920) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1200x1920;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";	
			manualHeight = 512;
			MPmanualHeight = 512;
			MPzoom = 1.7f;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 1824) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android1200x1824;
					replacementPrefix = "UD";
					tk2dPrefix = "4x";
					manualHeight = 486;
					MPzoom = 1.7f;
					MPmanualHeight = 486;			
				} 
				else if (Screen.height == 1839) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android1200x1839;
					replacementPrefix = "UD";
					tk2dPrefix = "4x";
					manualHeight = 490;
					MPzoom = 1.7f;
					MPmanualHeight = 486;			
				} 
				else if (Screen.height == 1848) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android1200x1848;
					replacementPrefix = "UD";
					tk2dPrefix = "4x";
					manualHeight = 492;
					MPzoom = 1.7f;
					MPmanualHeight = 492;			
				} 
			}
		}
		else if (width == 1280 && height == 1836) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1280x1836;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			manualHeight = 459;
			MPzoom = 1.7f;
			MPmanualHeight = 486;
		}
		else if (width == 640 && height == 1136) {
			DEVICE_TYPE = (int)GlobalVars.Device.android640x1136;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 568;
			MPzoom = 0.9f;
			MPmanualHeight = 568;
		}
		else if (width == 768 && height == 976) {
			DEVICE_TYPE = (int)GlobalVars.Device.android768x976;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			// The chained assignment gives both heights 488.
			MPmanualHeight = manualHeight = 488;
			MPzoom = 0.95f;
		}
		else if (width == 768 && height == 1024) {
			DEVICE_TYPE = (int)GlobalVars.Device.android768x1024;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			MPmanualHeight = manualHeight = 512;
			MPzoom = 1f;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 976) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android768x976;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					MPmanualHeight = manualHeight = 488;
					MPzoom = 0.95f;			
				} 
			}
		}
		else if (width == 768 && height == 1184) {
			DEVICE_TYPE = (int)GlobalVars.Device.android768x1184;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 494;
			MPzoom = 1.1f;
			MPmanualHeight = 494;
		}
		else if (width == 768 && height == 1280) {
			DEVICE_TYPE = (int)GlobalVars.Device.android768x1280;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 534;
			MPzoom = 1.1f;
			MPmanualHeight = 546;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 1184) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android768x1184;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 494;
					MPzoom = 1.1f;
					MPmanualHeight = 494;			
				} 
			}
		}
		else if (width == 800 && height == 1232) {
			DEVICE_TYPE = (int)GlobalVars.Device.android800x1232;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 493;
			MPzoom = 1.1f;
			MPmanualHeight = 493;	
		}
		else if (width == 800 && height == 1216) {
			DEVICE_TYPE = (int)GlobalVars.Device.android800x1216;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 486;
			MPzoom = 1.1f;
			MPmanualHeight = 568;
		}
		else if (width == 800 && height == 1205) {
			DEVICE_TYPE = (int)GlobalVars.Device.android800x1205;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 536;
			MPzoom = 1.1f;
			MPmanualHeight = 568;
		}
		else if (width == 800 && height == 1280) {
			DEVICE_TYPE = (int)GlobalVars.Device.android800x1280;
			replacementPrefix = "HD";
			tk2dPrefix = "2x";
			manualHeight = 512;
			MPzoom = 1.1f;
			MPmanualHeight = 512;
			
			// check exact resolutions
			if (Screen.width != width || Screen.height != height) {
				if (Screen.height == 1205) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android800x1205;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 536;
					MPzoom = 1.1f;
					MPmanualHeight = 568;			
				} 
				else if (Screen.height == 1232) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android800x1232;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 493;
					MPzoom = 1.1f;
					MPmanualHeight = 493;			
				} 
				else if (Screen.height == 1216) {			
					DEVICE_TYPE = (int)GlobalVars.Device.android800x1216;
					replacementPrefix = "HD";
					tk2dPrefix = "2x";
					manualHeight = 486;
					MPzoom = 1.1f;
					MPmanualHeight = 568;			
				} 
			}
		}
		else if (width == 1536 && height == 2048) {
			DEVICE_TYPE = (int)GlobalVars.Device.android1536x2048;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			MPmanualHeight = manualHeight = 512;
			MPzoom = 1f;
		}
		else if (width > 1536) {
			// This is the catch-all branch, matching any width above 1536 whatever the height. No
			// earlier pair is wider, so every such screen lands here under androidBig with the
			// 1536x2048 settings.
			DEVICE_TYPE = (int)GlobalVars.Device.androidBig;
			replacementPrefix = "UD";
			tk2dPrefix = "4x";
			MPmanualHeight = manualHeight = 512;
			MPzoom = 1f;
		}
		
		
		
		// Both branches store the real size under the Real key and Unity's size under the Usable
		// key. When the two match, the same number goes into both keys.
		if (width != Screen.width) {
			ES2.Save (width, "generalScreenWReal");
			ES2.Save (Screen.width, "generalScreenWUsable");
		} else {
			ES2.Save (Screen.width, "generalScreenWReal");
			ES2.Save (Screen.width, "generalScreenWUsable");
		}
		
		if (height != Screen.height) {
			ES2.Save (height, "generalScreenHReal");
			ES2.Save (Screen.height, "generalScreenHUsable");
		} else {
			ES2.Save (Screen.height, "generalScreenHReal");
			ES2.Save (Screen.height, "generalScreenHUsable");
		}
		
		// Saved so the choices outlive this scene. This method only saves the multiplayer height
		// and zoom; it does not apply them.
		ES2.Save (DEVICE_TYPE, "generalDevice");
		ES2.Save (replacementPrefix, "generalUIPrefix");
		ES2.Save (tk2dPrefix, "generalUI2DPrefix");
		
		ES2.Save (manualHeight, "generalManualHeight");
		ES2.Save (MPmanualHeight, "generalMultiplayerManualHeight");
		ES2.Save (MPzoom, "generalMultiplayerZoom");
		
		// send UI and tk2d prefix commands to all scripts
		tk2dSystem.CurrentPlatform = tk2dPrefix;
		
		// UIRoot's manualHeight is the fixed virtual height NGUI scales the UI to.
		UIRootObject.GetComponent<UIRoot>().manualHeight = manualHeight;
		
		// load correct UI atlases		
		GameObject replacementObject1 = Resources.Load("UI/" + replacementPrefix+ "/UIAtlas-" + replacementPrefix, typeof(GameObject)) as GameObject;
		// Each path is built from the prefix, for example UI/HD/UIAtlas-HD. Each reference atlas
		// or font then draws through its loaded replacement. Resources.Load returns null for a
		// missing path, and GetComponent would then throw. The MakePixelPerfect broadcast comes
		// after all four swaps so widgets resize to the new atlases.
		uiAtlas1.replacement = replacementObject1.GetComponent<UIAtlas>();	
		GameObject replacementObject2 = Resources.Load("UI/" + replacementPrefix+ "/FontAtlas1-" + replacementPrefix, typeof(GameObject)) as GameObject;
		fontAtlas1.replacement = replacementObject2.GetComponent<UIAtlas>();	
		
		GameObject replacementObject3 = Resources.Load("UI/" + replacementPrefix+ "/SignikaSize1-" + replacementPrefix, typeof(GameObject)) as GameObject;
		RefSignika1.replacement = replacementObject3.GetComponent<UIFont>();	
		GameObject replacementObject4 = Resources.Load("UI/" + replacementPrefix+ "/SignikaSize2-" + replacementPrefix, typeof(GameObject)) as GameObject;
		RefSignika2.replacement = replacementObject4.GetComponent<UIFont>();	
		
		// send new atlas dimensions as UI command to all scripts (to realign sprites)
		UIRoot.Broadcast("MakePixelPerfect");
		
		
		// init SDKs		
		FacebookCombo.init();	
		// These calls initialise the social, ad and analytics SDKs with fixed credentials on every
		// launch, then record a game start event.
		TwitterCombo.init("TWITTER_CONSUMER_KEY_PLACEHOLDER","TWITTER_CONSUMER_SECRET_PLACEHOLDER");
		Chartboost.init("CHARTBOOST_APP_ID_PLACEHOLDER", "CHARTBOOST_APP_SIGNATURE_PLACEHOLDER", "CHARTBOOST_APP_ID_2_PLACEHOLDER", "CHARTBOOST_APP_SIGNATURE_2_PLACEHOLDER", true); 						
		FlurryAndroid.onStartSession("FLURRY_API_KEY_PLACEHOLDER", true, false);				
		Plugin.sendFlurry("Game_Start");
	}
	
	
	
	
	// --------------------------
	
	private void Start ()
	{		
		// Reset rewinds the tween before Play(true) runs it forward, so the fade always begins
		// from its start state.
		tweenBlack.enabled = true;
		tweenBlack.Reset();
		tweenBlack.Play(true); 
	}
	
	
	
	
	
	
	// --------------------------
	// INTRO
	
	public void startFadeOut ()
	{		
		// The name tween uses the same reset-then-play pattern.
		tweenName.enabled = true;
		tweenName.Reset();
		tweenName.Play(true);
	}
	
	
	
	
	// --------------------------
	
	public void introFaded ()
	{
		// The coroutine is started by name, so renaming fadeWait breaks this call without a
		// compile error.
		StartCoroutine("fadeWait");
	}
	
	// --------------------------
	
	IEnumerator fadeWait ()
	{				
		// Waits 0.5 seconds, then branches on langFound.
		yield return new WaitForSeconds (GlobalVars.UI_TIME_BLACKTRANSITIONFADE);
		
		if (!langFound) { // languages not yet selected
			showLanguageSelection();
		} else {
						
			switchScene();					
		}	
	}
	
	
	
	// --------------------------
	// LANGUAGE
	
	public void showLanguageSelection ()
	{		
		// Shows the picker. Each language handler then saves the choice and leaves through
		// switchScene.
		NGUITools.SetActive(GroupLanguageSelection, true);					
	}
	
	// --------------------------
	
	public void langEnglish ()
	{		
		// Index 0 is English. The other handlers use 1 German, 2 French, 3 Italian, 4 Spanish, 5
		// Portuguese and 6 Finnish, so these indices must follow the order of GAME_LANGUAGES.
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[0];
		saveLang();
		switchScene();
	}
	
	// --------------------------
	
	public void langFinnish ()
	{		
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[6];
		saveLang();
		switchScene();
	}
	
	// --------------------------
	
	public void langGerman ()
	{
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[1];
		saveLang();
		switchScene();
	}
	
	// --------------------------
	
	public void langFrench ()
	{
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[2];
		saveLang();
		switchScene();
	}
	
	// --------------------------
	
	public void langSpanish ()
	{
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[4];
		saveLang();
		switchScene();
	}
	
	// --------------------------
	
	public void langPortuguese ()
	{
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[5];
		saveLang();
		switchScene();
	}
	
	// --------------------------	
	
	public void langItalian ()
	{
		Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[3];
		saveLang();
		switchScene();
	}
	
	// --------------------------
	
	public void saveLang ()
	{
		// Stores the language under "lang", the key Awake checks to skip the picker on later
		// starts. It then reports the choice as a Language_Selected event.
		ES2.Save(Localization.instance.currentLanguage, "lang");
		
		// send to flurry
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();		
		flurryParams.Add("Language", Localization.instance.currentLanguage+"");
		Plugin.sendFlurry("Language_Selected", flurryParams);
	}
	
	
	// --------------------------
	// SWITCH SCENE
	
	public void switchScene ()
	{		
		// Reached either straight from fadeWait or from a language handler. Deactivating the
		// picker also covers the case where it was never shown.
		NGUITools.SetActive(GroupLanguageSelection, false);					
		NGUITools.SetActive(txtLoading, true);	
		
			
		// Also started by name, so fadeWait2 must keep that exact name.
		StartCoroutine("fadeWait2");			
	}
	
	// --------------------------
	
	IEnumerator fadeWait2 ()
	{		
		// needed for loading speed		
		yield return new WaitForSeconds (GlobalVars.UI_TIME_BLACKTRANSITIONFADE);	
		
		// Application.LoadLevel replaces the current scene, and this script ends with it. The
		// scene name must be in the build settings.
		Application.LoadLevel("MainMenuNew");
	}
	
	
}
