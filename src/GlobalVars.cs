/*
 * Holds the game's shared tuning values as static members of one class: device ids, language
 * names, fade timings, progression and reward tables, palette colours, board codes and score
 * values. Startup reads several of them to seed the save store and choose the language, for
 * example GAME_VERSION, STARTING_GEMS, LEVEL_LIMITS and GAME_LANGUAGES. Members declared const are
 * fixed at compile time. The other static fields and arrays stay writable at run time, and every
 * reader shares them.
 */
using UnityEngine;

public class GlobalVars {	
	
	// game constants --------------------------
	
	// version		
	public static int GAME_VERSION = 5;
	/// <summary>
	/// Startup casts the chosen member to int and saves it as "generalDevice". It leaves 0 when no
	/// resolution matches, and no member uses 0. Values fall in three ranges: 1 to 5, 100 to 143,
	/// and 200.
	/// </summary>
	public enum Device {
		iPod = 1,
		iPodRetina = 2,
		iPhoneWide = 3,
		iPad = 4,
		iPadRetina = 5,
		android320x480 = 100,
		android480x800 = 101,
		android480x854 = 102,
		android600x1024 = 103,
		android800x1280 = 104,
		android640x960 = 105,
		android640x1136 = 106,
		android768x1024 = 107,
		android1536x2048 = 108,
		android720x1280 = 109,
		android800x1205 = 110,
		android540x960 = 111,
		android600x960 = 112,
		android1080x1920 = 113,
		android1200x1920 = 114,
		androidBig = 115,
		android1080x1824 = 116,
		android1200x1824 = 117,
		android1200x1848 = 118,
		android720x1184 = 119,
		android768x1184 = 120,
		android800x1232 = 121,
		android1080x1776 = 122,
		android768x1280 = 123,
		android480x728 = 124,
		android480x752 = 125,
		android480x764 = 126,
		android480x765 = 127,
		android480x782 = 128,
		android540x888 = 129,
		android600x1018 = 130,
		android600x976 = 131,
		android600x764 = 132,
		android600x988 = 133,
		android240x320 = 134,
		android1080x1848 = 135,
		android1200x1839 = 136,
		android1280x1836 = 137,
		android720x1200 = 138,
		android720x1208 = 139,
		android720x1210 = 140,
		android720x1232 = 141,
		android768x976 = 142,
		android800x1216 = 143,
		wp8WVGA = 200
	};
	
	// languages
	public static string[] GAME_LANGUAGES = { "English", "German", "French", "Italian", "Spanish", "Portuguese", "Finnish" };
	
	// UI time
	public static float UI_TIME_BLACKTRANSITIONFADE = 0.5f;
	/// <summary>
	/// UI_TIME_BLACKTRANSITIONFADE above is used twice at startup: once as the pause after the
	/// intro fade, and again before the menu scene loads.
	/// </summary>
	public static float UI_TIME_BLACKFADE = 0.35f;
	public static float UI_TIME_MAGICIAN_ITEM_FADE = 0.25f;
	public static float UI_TIME_MAGICIAN_BACKGROUND_FADE = 0.5f;
	
	// levels & multiplier	
	public static int MAX_LEVEL = 30;
	/// <summary>
	/// Startup scans LEVEL_LIMITS from 0 to MAX_LEVEL inclusive, so that table needs MAX_LEVEL + 1
	/// entries, 31 here. MAX_MISSION_SETS matches the 15 entries of each MISSIONSET_REWARD array.
	/// </summary>
	public static int MAX_MISSION_SETS = 15;
	public static int BOOSTS_UNLOCKED_LEVEL = 3;
	
	// ads
	public static int GAMES_BETWEEN_ADS = 3;
	public static int TIME_BETWEEN_ADS = 4*60;

	// misc
	public static int STARTING_MULTIPLIER = 1;
	/// <summary>
	/// Startup writes STARTING_MULTIPLIER, STARTING_GEMS and STARTING_LEVEL only into keys that do
	/// not exist yet, so editing them affects new saves only. A save migrated at startup takes its
	/// level and multiplier from LEVEL_LIMITS instead.
	/// </summary>
	public static int STARTING_GEMS = 10000;
	public static int STARTING_LEVEL = 1;
	public static int EXTRA_TIME_START_PRICE = 750;
	public static int MAX_INGAME_GEMS = 300;		
	
	// magicians
	public static int GENERAL_MAGICIANS = 4;	
	public static int GENERAL_MAGICIAN_ITEMS = 6;
	public static int GENERAL_MAGICIAN_ITEMS_PER_SET = 3;
	
	// UI
	public static int SHOP_ITEM_HEIGHT = 90;
	
	/// <summary>
	/// Unity colours are RGBA floats from 0 to 1. The two transparent entries are white with alpha
	/// 0 and 0.8.
	/// </summary>
	public static Color COLOR_BUTTONTEXT_DISABLED = new Color (0.4f, 0.4f, 0.4f, 1.0f);
	public static Color COLOR_BLACK = new Color (0, 0, 0, 1.0f);
	public static Color COLOR_FULL = new Color (1.0f, 1.0f, 1.0f, 1.0f);	
	public static Color COLOR_TRANSPARENT_FULL = new Color (1.0f, 1.0f, 1.0f, 0);
	public static Color COLOR_TRANSPARENT_80 = new Color (1.0f, 1.0f, 1.0f, 0.8f);
		
	
	// screenshot
	public static string SCREENSHOT_FILE_NAME = "MysticMarblesScreenshot.png";
	
	// GAMECENTER
	public static string GAMECENTER_LEADERBOARD_1 = "mysticmarbles_mode_1";

	// SERVER
	public static string SERVER_URL = "https://game-server.example/";
	public static string URL_ADD = "";
	
	
	
	// power ------------------------------
	
	// basic points
	public static float POWER_ONE_TILE = 0.05f;
	public static float POWER_MULTIPLIER_ADDT_TILES = 1.5f; // for each extra tile
	
	
	
	
	
	
	
	// group colors
	public static Color COLOR_TILE_1 = new Color (1.0f, 0.93f, 0.14f, 1.0f); // G
	public static Color COLOR_TILE_2 = new Color (1.0f, 0.24f, 0.3f, 1.0f); // R
	public static Color COLOR_TILE_3 = new Color (0.7f, 0.7f, 0.7f, 1.0f); // S
	public static Color COLOR_TILE_4 = new Color (1.0f, 0.59f, 0.28f, 1.0f); // O
	public static Color COLOR_TILE_5 = new Color (0.24f, 0.67f, 1.0f, 1.0f); // B
	public static Color COLOR_TILE_6 = new Color (1.0f, 0.4f, 1.0f, 1.0f); // P2
	public static Color COLOR_TILE_7 = new Color (0.23f, 1.0f, 0.32f, 1.0f); // P1
	
	// character colors
	public static Color[] COLOR_CHARACTER_BACKGROUND = new Color[] {
		new Color (0.19607f, 0.33333f, 0.52549f, 1.0f), // blue
		new Color (0.19607f, 0.52549f, 0.21176f, 1.0f), // green
		new Color (0.52549f, 0.40392f, 0.19607f, 1.0f), // orange
		new Color (0.37254f, 0.196078f, 0.52549f, 1.0f) // purple
	};
	
	/// <summary>
	/// Same order and count as COLOR_CHARACTER_BACKGROUND: four entries, the number held by
	/// GENERAL_MAGICIANS.
	/// </summary>
	public static Color[] COLOR_CHARACTER_TITLE = new Color[] {
		new Color (0.172549f, 0.33333f, 0.54901f, 1.0f), // blue
		new Color (0.172549f, 0.54901f, 0.19215f, 1.0f), // green
		new Color (0.54901f, 0.41176f, 0.17254f, 1.0f), // orange
		new Color (0.37647f, 0.172549f, 0.54901f, 1.0f) // purple
	};
	
	
	
	// level limits	
	public static ulong[] LEVEL_LIMITS = new ulong[] {0, 0, 1000, 10000, 30000, 90000, 180000, 300000, 500000, 800000, 1150000, 1550000, 2000000, 2500000, 3200000, 4000000, 5000000, 6500000, 10000000, 18000000, 30000000, 50000000, 85000000, 145000000, 250000000, 500000000, 1000000000, 2000000000, 4000000000, 8000000000, 16000000000}; // limits for ONLY PM2
	
	/// <summary>
	/// Has 31 entries, one per index of LEVEL_LIMITS above. LEVEL_LIMITS needs ulong because its
	/// top thresholds exceed the int and uint ranges. Startup takes the last index whose threshold
	/// the saved total reaches. A total of 95000 gives level 5, since 90000 ≤ 95000 &lt; 180000,
	/// and a total of 0 gives level 1 because indices 0 and 1 both hold 0.
	/// </summary>
	public static int[] LEVELUP_GEM_REWARD = new int[] {0, 0, 250, 500, 750, 1000, 1250, 1500, 1750, 2000, 2250, 2500, 2750, 3000, 3250, 3500, 3750, 4000, 4250, 4500, 4750, 5000, 5250, 5500, 5750, 6000, 6500, 7000, 7500, 8000, 8500};
	public static string[] LEVELUP_NEW_ITEM = new string[] {"", "", "", "amulet1", "amulet3", "item10004", "amulet5", "item10105", "amulet7", "", "item10206", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""};
	
	/// <summary>
	/// Fifteen entries each, one per mission set. Gems and magic points rise together, starting at
	/// 200 and 300 for the first set.
	/// </summary>
	public static int[] MISSIONSET_REWARD_GEMS = new int[] {200, 400, 600, 800, 1000, 1200, 1400, 1600, 1800, 2000, 2500, 3000, 3500, 4000, 4500};
	public static int[] MISSIONSET_REWARD_MAGICPOINTS = new int[] {300, 600, 900, 1200, 1500, 1800, 2100, 2400, 2700, 3000, 4000, 5000, 6000, 7000, 8000};
	
	
	// board directions (a tile's fallDirection)
	public const int UP = 1;
	/// <summary>
	/// Plain ints, so direction comparisons depend on these exact values. UP, RIGHT, DOWN and LEFT
	/// run clockwise as 1 to 4.
	/// </summary>
	public const int RIGHT = 2;
	public const int DOWN = 3;
	public const int LEFT = 4;
	
	// tile types: colours 1 to TILE_COLOR_AMOUNT, then the specials
	public const int TILE_COLOR_AMOUNT = 7;
	/// <summary>
	/// The special codes sit above the colour range 1 to TILE_COLOR_AMOUNT, so they stay distinct
	/// from colour values only while TILE_COLOR_AMOUNT is below 20.
	/// </summary>
	public const int TILE_TYPE_SPECIAL_QUESTION_MARK = 20;
	public const int TILE_TYPE_BONUS_SPECIAL_TILE = 30;
	public const int TILE_TYPE_BOMB_ANIM = 41;
	public const int TILE_TYPE_STAR_ANIM = 51;
	public const int TILE_TYPE_LINE_ANIM = 61;
	
	// special mode icons
	public const int SPECIAL_ICON_BOMB = 1;
	public const int SPECIAL_ICON_STAR = 2;
	public const int SPECIAL_ICON_LINE = 3;
	public const int SPECIAL_ICON_DOUBLEPOINTS = 4;
	
	// bonus shapes
	public const int BONUSSHAPE_L = 1;
	public const int BONUSSHAPE_T = 2;
	public const int BONUSSHAPE_X = 3;
	
	// depth of the marble board (its colliders)
	public const float COLLIDERMARBLE_Z = 18.0f;
	
	
	// time	
	public static int TIME_SPECIAL_DOUBLEPOINTS = 5;
	public static int TIME_SPECIAL_SPELL_BW = 5;	
	public static Vector3 SPECIAL_SPELL_TINY_SIZE = new Vector3(0.4f, 0.4f, 0.4f);	
	public static int TIME_SPECIAL_SPELL_TINY = 5;	
	public static int TIME_SPECIAL_BOMB_MODE = 5;
	public static int TIME_SPECIAL_STAR_MODE = 5;  
	public static int TIME_SPECIAL_LINE_MODE = 5;
	public static int TIME_SYNC_INTERVAL = 1200; // 20 min
	public static int TIME_SYNC_INTERVAL_FACEBOOK = 600; // 10 min	
	
	
	// score ------------------------------
	
	// basic points
	public static int POINTS_ONE_TILE = 5;
	public static int POINTS_ONE_TILE_BONUS_SHAPE = 10; // +
	public static int POINTS_EXTRA_TILE_BONUS_SHAPE = 12; // also for L shape
	public static int POINTS_ONE_TILE_SPECIAL_BOMB = 8; // +
	public static int POINTS_ONE_TILE_SPECIAL_STAR = 15; // +
	public static int POINTS_ONE_TILE_SPECIAL_LINE = 20; // +
	/// <summary>
	/// Match points grow with match length from 3 to 8 tiles, one field per length.
	/// </summary>
	public static int POINTS_MATCH_3 = 10;
	public static int POINTS_MATCH_4 = 20;
	public static int POINTS_MATCH_5 = 35;
	public static int POINTS_MATCH_6 = 50;
	public static int POINTS_MATCH_7 = 65;
	public static int POINTS_MATCH_8 = 100;
	// extra
	public static int POINTS_QUESTION_MARK = 100;
	// multiplier
	public static float POINTS_MULTIPLIER_ADDT_TILES = 2f;	
	
	/// <summary>
	/// The X shape scores double the L and T bonus: 200 against 100.
	/// </summary>
	public static int POINTS_BONUS_L_SHAPE = 100;
	public static int POINTS_BONUS_T_SHAPE = 100;
	public static int POINTS_BONUS_X_SHAPE = 200;
	
	
}
