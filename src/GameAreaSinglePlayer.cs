/*
 * Runs one single-player round of a tile game on an 8 by 8 board: setup, countdown, touch
 * dragging, match detection and scoring, special tiles and timed modes, the end-of-round
 * resolution and the saving of statistics. Board state lives in parallel [x, y] arrays (tiles,
 * tileValues, deleteTiles, fxTiles, gridPositions), and most methods read and rewrite them. A drag
 * pushes a whole row or column one cell, drops the tile at the far edge and spawns a copy of the
 * dragged tile behind it, so a move only counts when the tile behind is the same type. Matches are
 * first marked in deleteTiles and later removed by deleteAndCreateBlocks, which does nothing while
 * specialFxDone or specialTilesDone is false; it then collapses the board in the last fall
 * direction and refills it from the tile pool. Update drives play in gameState 1, 5 and 6, while
 * Countdown ticks once a second through InvokeRepeating and leads either to the extra-time window
 * or to EndTheGame and gameEndChecks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameAreaSinglePlayer : MonoBehaviour {
	
	//ASSIGN BY HAND
	private AnimationsSinglePlayer _scriptAnimationsSinglePlayer;
	/// <summary>
	/// Also fetched from this GameObject; its tutorialNComplete flags (0 or 1) and its
	/// tutorialActive step number gate many branches below.
	/// </summary>
	private Tutorial _scriptTutorial;
	
	/// <summary>
	/// Inspector-assigned holder; Awake reads MissionManager, LevelManager, ShopItemManager and
	/// BoostItemHandler from these objects, so a missing assignment fails there before anything
	/// else runs.
	/// </summary>
	public GameObject Missions;
	private MissionManager _scriptMissionManager;
	
	public GameObject Level;
	private LevelManager _scriptLevelManager;
	
    public GameObject shopItemManager;
    private ShopItemManager _scriptShopItemManager;
	
	public GameObject boostItemManager;
	private BoostItemHandler _scriptBoostItemHandler;

	/// <summary>
	/// Copied onto every tile in createTile.
	/// </summary>
	public int player = 1;
	
	/// <summary>
	/// Float score, shown through ToString("0000000"), so 1234 appears as 0001234.
	/// </summary>
	public float score = 0;
	/// <summary>
	/// Effective multiplier used in every points formula. updateScoreMultiplier sets it to the
	/// level multiplier plus boostMultiplier plus magicianMultiplier; resetVariables starts it at
	/// the level multiplier.
	/// </summary>
	public int scoreMultiplier = 1;
	/// <summary>
	/// Set to 3 by boost 3 at round start and back to 0 by Countdown after ten seconds of play.
	/// </summary>
	public int boostMultiplier = 0;
	public int magicianMultiplier = 0;
	/// <summary>
	/// 1 normally and 2 while double points runs; it multiplies every score formula.
	/// </summary>
	private int specialDoublePointsMultiplier = 1;
	/// <summary>
	/// When above zero, increaseScore calls rivalBeaten on every score gain that leaves score above
	/// it.
	/// </summary>
	public float rivalScore = 0;
	/// <summary>
	/// Cap used by GetRandomTile: while currentBonusTiles is at or above it, a drawn bonus tile
	/// (20, 30 or 70) is replaced by a plain colour.
	/// </summary>
	private int maxBonusTiles = 5;
	/// <summary>
	/// Number of bonus tiles (20, 30, 70) on the board. GetRandomTile and initTiles raise it and
	/// removeTileNEW lowers it; together with currentSpecialTiles it keeps the sparkling loop
	/// playing.
	/// </summary>
	public int currentBonusTiles = 0;
	/// <summary>
	/// Number of special tiles (40, 50, 60) made by combineMatchTiles and still on the board.
	/// </summary>
	public int currentSpecialTiles = 0;
	public bool leveledUp = false;
	/// <summary>
	/// gameState saved by pauseClicked and restored by unPause.
	/// </summary>
	private int gamemodeBeforePause;
	/// <summary>
	/// Set by firstGameAfterTutorial. While true, GetRandomTile yields plain colours only, the
	/// timer never changes the top bar, and gameStart does not treat tutorial 2 as pending.
	/// </summary>
	public bool firstGameAfterTutorial1 = false;
	
	/// <summary>
	/// Seconds left in the round; Countdown lowers it once a second. Awake copies the inspector
	/// value to originalPlaytime, and resetVariables restores it from there each round.
	/// </summary>
	public int playtime = 60;
	private int originalPlaytime;
	/// <summary>
	/// Countdown calls changeMagician every this many seconds; timeToTopbarChange counts up to it
	/// and then resets.
	/// </summary>
	public int timeTopbarchange = 15;
	private int timeToTopbarChange = 0;
	public float timeNotificationStay = 3.0f;
	/// <summary>
	/// Number of times the extra-time window was accepted this round; set 8 mission 1 needs it to
	/// be at least 1.
	/// </summary>
	public int amountExtraTimeBought = 0;
	
	/// <summary>
	/// Idle seconds before suggestMove highlights a possible move; timeUntilSuggest counts down
	/// from this value and is reset by any activity.
	/// </summary>
	public int waitUntilSuggestTile = 5;
	private int timeUntilSuggest;
	/// <summary>
	/// Cell currently highlighted by suggestMove, or -1 when no highlight is showing;
	/// StopTileSuggestion uses it to stop the animation.
	/// </summary>
	private int suggestedTileX = -1;
	private int suggestedTileY = -1;
	
	/// <summary>
	/// Durations in seconds for the board drop, the gem icon flight, score labels, the scale of the
	/// third tile and its fade-in.
	/// </summary>
	public float timeAnimBoardDrop = 0.4f;
	public float timeGemFly = 0.75f;
	public float timeAnimScoreText = 0.75f;
	public float timeAnimScale = 0.5f;
	public float timeAnimAlpha = 0.25f;
	
	//BOOSTERS
	private bool specialDoublePointsActive = false;
	/// <summary>
	/// Each timed mode keeps an active flag, a duration in seconds (restored from GlobalVars each
	/// round and raised by 4 with boost 7) and the seconds left, which Countdown lowers.
	/// </summary>
	private int specialDoublePointsDuration = GlobalVars.TIME_SPECIAL_DOUBLEPOINTS;
	private int specialDoublePointsTimeLeft = 0;
	
	private bool specialBombModeActive = false;
	private int specialBombModeDuration = GlobalVars.TIME_SPECIAL_BOMB_MODE;
	private int specialBombModeTimeLeft = 0;

	private bool specialStarModeActive = false;
	private int specialStarModeDuration = GlobalVars.TIME_SPECIAL_STAR_MODE;
	private int specialStarModeTimeLeft = 0;

	private bool specialLineModeActive = false;
	private int specialLineModeDuration = GlobalVars.TIME_SPECIAL_LINE_MODE;
	private int specialLineModeTimeLeft = 0;
	
	//TILES
	private Vector3 originalColliderSize = new Vector3(1.0f, 1.0f, 1.0f);
	


	//TILEPOOL
	public GameObject TilePoolObject;
	/// <summary>
	/// Source of pooled tile objects; createTile asks it for a tile of a given type.
	/// </summary>
	private TilePool tilePoolScript;
	
	//DRAG & DROP
	private float dragThreshold;
	/// <summary>
	/// Distance the finger must move from the tile before the drag locks onto one axis. Awake picks
	/// one of these values and sets dragBorderValue to it plus 6, so 26 units with the defaults
	/// completes the move.
	/// </summary>
	private float dragThresholdiPhone = 20.0f;
	private float dragThresholdiPad = 20.0f;
	private float dragBorderValue;
	public float dragResistance;
	/// <summary>
	/// When above 0, createTile gives each new tile this z rotation in degrees.
	/// </summary>
	public int Rotation;
	/// <summary>
	/// Duration of the snap-back tween when a drag is released early.
	/// </summary>
	private float timeAnimResetDrag = 0.15f;
	/// <summary>
	/// Duration of tiles falling into place, of merge slides and of refills.
	/// </summary>
	private float timeAnimTileDrop = 0.3f;
	
	//GAME VARIABLES
	public GameObject ingameMarbles;
	/// <summary>
	/// Tile object in each cell, indexed [x, y] with x the column and y the row.
	/// </summary>
	private GameObject[,] tiles;
	/// <summary>
	/// Tile type per cell: 1 to 7 are plain colours, 20 and above are specials, and -1 marks an
	/// empty cell while the board is being rebuilt.
	/// </summary>
	private int[,] tileValues;
	/// <summary>
	/// 0 keeps the cell; any other value (the tile's own type) marks it for removal by the next
	/// deleteAndCreateBlocks, and marked cells are skipped as start points by hasMatches.
	/// </summary>
	private int[,] deleteTiles;
	/// <summary>
	/// Cells whose removal should play their particle effect; removeTileNEW clears the flag when it
	/// plays it.
	/// </summary>
	private bool[,] fxTiles;
	/// <summary>
	/// Local position of each cell, filled when a board is built. Update snaps every tile that is
	/// not mid-tween back to its cell on each frame.
	/// </summary>
	private Vector3[,] gridPositions;
	/// <summary>
	/// Board size; the tutorial layouts and the 24-tile line bonus assume 8 by 8.
	/// </summary>
	private int tilesX = 8;
	private int tilesY = 8;
	/// <summary>
	/// Centre of cell (0,0). Cell (x, y) sits x*tileSizeX to the right and y*tileSizeY below it, so
	/// row index grows downward on screen.
	/// </summary>
	public Vector3 leftTopCorner = new Vector3(0, 0, 0);
	public Vector3 rightBottomCorner = new Vector3(0, 0, 0);
	public float tileSizeX = 40.0f;
	public float tileSizeY = 40.0f;
	/// <summary>
	/// Direction deleteAndCreateBlocks collapses the board in when no drag is in progress; set by
	/// the last move or merge.
	/// </summary>
	private int lastFallDirection = 3; //3-down, 4-left, 1-up, 2-right
	
	//SCORE TEXT
	public int amountScoretextObjects = 1;
	public int amountScoretextBonusObjects = 1;
	/// <summary>
	/// Pooled score labels, with a parallel flag per label that is true while the label is free.
	/// </summary>
	private GameObject[] scoretextObjects;
	private bool[] scoretextIndexes;
	private GameObject[] scoretextBonusObjects;
	private bool[] scoretextBonusIndexes;
	
	//UI
	public UIAtlas RefUIAtlas1;
	/// <summary>
	/// The public reference atlases and fonts get their replacement pointed, in Awake, at the
	/// variant named by the saved generalUIPrefix, which defaults to SD.
	/// </summary>
	private UIAtlas uiAtlas1;
	
	public UIAtlas RefFontAtlas1;
	private UIAtlas fontAtlas1;
	
	public UIFont RefHoboSize2;
	public UIFont RefSignikaSize1;
	public UIFont RefSignikaSize2;
	
	public GameObject groupBottomLeftElements;
	public GameObject groupGameplayScoretext;
	
	public GameObject barGameTime;
	public UISlider barGameTimeSlider;
	public GameObject barGameTimeForeground;
	public UILabel labelGameTime;
	public GameObject labelGameTimeGO;
	
	public UILabel labelGameScore;
	public UILabel labelGameMultiplier;
	public GameObject labelGameMultiplierGO;
	
	public GameObject txtScore;
	public GameObject txtScoreBonus;
	
	public GameObject scoreGemIcon;
	
	public GameObject groupIngameGem;
	public GameObject ingameGemIcon;
	public GameObject ingameGemLabel;
	
	/// <summary>
	/// Four icon slots for active modes. ingameSpecialModeIconIndexes stores the mode shown in each
	/// slot: 1 bomb, 2 star, 3 line, 4 double points, 0 free.
	/// </summary>
	public GameObject[] ingameSpecialModeIcons;
	private int[] ingameSpecialModeIconIndexes = new int[4];
	
	/// <summary>
	/// Tile under the finger while a drag is in progress, with its Tile component alongside.
	/// </summary>
	public GameObject draggedTile;
	public Tile draggedTileScript;
	
	/* DRAGGING */
	public bool dragging = false;
	/// <summary>
	/// Local position of the dragged tile when the touch began; the lock threshold and the
	/// completion border are measured from it.
	/// </summary>
	public Vector3 dragStartPos = new Vector3(0, 0, 0);
	
	/// <summary>
	/// False while the board is dropping in or being reshuffled; touches and the match check wait
	/// for it.
	/// </summary>
	public bool tilesReady = false;
	/// <summary>
	/// Set once the drag has chosen its axis; the four draggingX flags below record which direction
	/// was chosen.
	/// </summary>
	private bool dragLocked = false;
	private bool draggingTop = false;
	private bool draggingRight = false;
	private bool draggingDown = false;
	private bool draggingLeft = false;
	/// <summary>
	/// Set at touch start. A tile in the first or last row cannot be dragged vertically, and one in
	/// the first or last column cannot be dragged horizontally, so edge tiles only move along the
	/// other axis.
	/// </summary>
	public bool canDragTop = false;
	public bool canDragRight = false;
	public bool canDragDown = false;
	public bool canDragLeft = false;

	/// <summary>
	/// Stops Update rescanning a settled board on every frame. deleteAndCreateBlocks, ReShuffle and
	/// resetVariables clear it.
	/// </summary>
	private bool tilesAlreadyChecked = false;

	/// <summary>
	/// Besides the four states listed below, the code also uses 4 while playClicked or
	/// firstGameAfterTutorial prepare a board, 5 for tutorial play, 6 for extra moves after time is
	/// up, and 7 while the buy-more-time window is open.
	/// </summary>
	public int gameState = 0;
	/* GameStates
	 * 0 - Menu
	 * 1 - CountdownStarted
	 * 2 - Paused
	 * 3 - EndGame
	*/
	public GameObject UIRootObject;
	public GameObject btnPause;
	public GameObject labelCountdown;
	public GameObject labelNotification;
	
	/// <summary>
	/// Weights for the four outcomes of GetRandomTile (plain colour, 20, 30, 70); startTheGame
	/// points it at the standard table or, with boost 8, at the better one.
	/// </summary>
	private float[] tileProbabilities;
	/// <summary>
	/// Both tile tables sum to 1.0; the standard one gives 97.25% plain tiles and 1% each for types
	/// 20 and 30.
	/// </summary>
	private float[] tileStandardProbabilities = new float[]{0.9725f, 0.01f, 0.01f, 0.0075f};
	private float[] tileBetterProbabilities = new float[]{0.9425f, 0.025f, 0.025f, 0.0075f};
	/// <summary>
	/// Outcomes of a question tile in specialQuestion: points, gems, +5 seconds, double points.
	/// </summary>
	private float[] specialProbabilities = new float[]{0.35f, 0.05f, 0.3f, 0.3f};
	/// <summary>
	/// Draw for the points multiplier of a question tile: 1, 2 or 3.
	/// </summary>
	private float[] pointsProbabilities = new float[]{0.5f, 0.4f, 0.1f};
	/// <summary>
	/// Draw for a gem reward: 10, 20, 30, 40 or 50 gems.
	/// </summary>
	private float[] gemsProbabilities = new float[]{0.25f, 0.525f, 0.15f, 0.05f, 0.025f};
	
	/// <summary>
	/// Set once the first round has fully finished in gameEndChecks.
	/// </summary>
	public bool oneGamePlayed = false;
	
	//STATS
	private int generalDevice = 1;
	/// <summary>
	/// When 1, Everyplay recording is started with the round and paused and resumed along with it.
	/// </summary>
	public int generalRecord = 1;
	public int generalRenewAmulets = 1;
	
	/// <summary>
	/// Saved volumes. Music drops to the half value while a special mode or the extra-time window
	/// is active.
	/// </summary>
	private float soundVolumeFX_Full = 1.0f;
	private float soundVolumeMusic_Full = 1.0f;
	private float soundVolumeMusic_Half = 0.5f;
	
	/// <summary>
	/// Id of the LeanTween that drains the time bar, kept so it can be cancelled; -1 before the
	/// first one.
	/// </summary>
	private int tweenTimeBar = -1;
	/// <summary>
	/// Per-round counters reset by resetVariables, read by checkMissions and added to the saved
	/// totals in SaveData.
	/// </summary>
	public int amountMatches = 0;
	public int amountBonusLShapes = 0;
	public int amountBonusTShapes = 0;
	public int amountBonusXShapes = 0;
	public int amountSpecialSameColored = 0;
	public int amountSpecialQuestion = 0;
	public int amountSpecialBombMode = 0;
	public int amountSpecialStarMode = 0;
	public int amountSpecialLineMode = 0;
	public int amountSpecialGems = 0;
	public int amountBonusGems = 0;
	public bool newHighScore = false;
	public bool notificationActive = false;
	
	/// <summary>
	/// Layers hit by the touch and click raycasts.
	/// </summary>
	public LayerMask hitLayerMask;
	
	//COMPLETE STATS
	public float stats1PM2HighScore = 0.0f;
	public int stats1PM2GamesCount = 0;
	public int stats1PMatchCount = 0;
	
	private Vector3 dragPos = new Vector3(0, 0, 0);
	/// <summary>
	/// Sleep timeout in effect before play. Play sets Screen.sleepTimeout to -1 so the screen stays
	/// on; pause and round end restore this value.
	/// </summary>
	private int screenSleepTimeOut;
	/// <summary>
	/// Extra x offset added to gem icons and score labels, which live under UI parents and not
	/// under the board.
	/// </summary>
	public int deviceOffset = 0;

    //PARTICLE EFFECTS
    public GameObject effectTileParticle;
    public GameObject effectTileParticleGroup;
    /// <summary>
    /// One particle object per cell, built in Start and played when a flagged cell is removed.
    /// </summary>
    private GameObject[,] tileParticles;

    //FX PREFABS
    public GameObject gameplayBorders;
    public GameObject timebarBorders;
    
    //CFX
    public GameObject groupFX;	

	/// <summary>
	/// Beam effect prefab per tile colour; createSpecialFX picks one by tile value, and the pink
	/// one for line mode.
	/// </summary>
	public GameObject fxSpecialShapeGreen;
	public GameObject fxSpecialShapeBlue;
	public GameObject fxSpecialShapeRed;
	public GameObject fxSpecialShapeYellow;
	public GameObject fxSpecialShapeGrey;
	public GameObject fxSpecialShapePurple;
	public GameObject fxSpecialShapeOrange;
	public GameObject fxSpecialShapeTurquise;
	public GameObject fxSpecialShapePink;
	public GameObject fxMakeSpecialTile;
	public GameObject fxBomb;
	
	//AMULETS
	private int amuletExtraMovesLeft = 0;

	/// <summary>
	/// Recomputed on each Update: true when any tile on the board is mid-tween.
	/// </summary>
	private bool tilesAreAnimating = false;
	private Tile tmpTileScript;
	
	private GameObject clickedObject;

	/// <summary>
	/// Loads saved settings, wires up sibling components, builds the score-label pools and swaps UI
	/// atlases for the chosen variant. It runs before Start, which relies on the components found
	/// here.
	/// </summary>
	public void Awake() {
		// Kept so that pause and round end can restore the device's own setting.
		screenSleepTimeOut = Screen.sleepTimeout;
		
		_scriptAnimationsSinglePlayer = gameObject.GetComponent<AnimationsSinglePlayer>();
		_scriptTutorial = gameObject.GetComponent<Tutorial>();
		
		_scriptShopItemManager = shopItemManager.GetComponent<ShopItemManager>();
		_scriptBoostItemHandler = boostItemManager.GetComponent<BoostItemHandler>();
		
		_scriptMissionManager = Missions.GetComponent<MissionManager>();
		_scriptLevelManager = Level.GetComponent<LevelManager>();
		
		tilePoolScript = TilePoolObject.GetComponent<TilePool>();
		
		_scriptShopItemManager.initShopItems();
		
		// Each saved setting below falls back to its default when the key does not exist in ES2
		// storage.
		string genUIPrefix = "SD";
		if (ES2.Exists("generalUIPrefix")) {
			genUIPrefix = ES2.Load<string>("generalUIPrefix");
		} else {
			genUIPrefix = "SD";
		}

		if (ES2.Exists("generalDevice")) {
			generalDevice = ES2.Load<int>("generalDevice");
		} else {
			generalDevice = 1;
		}

		if (ES2.Exists("generalManualHeight")) {
			// UI root height comes from storage, or 480 when none was saved.
			UIRootObject.GetComponent<UIRoot> ().manualHeight = ES2.Load<int>("generalManualHeight");
		} else {
			UIRootObject.GetComponent<UIRoot> ().manualHeight = 480;
		}
		
		if (ES2.Exists("generalRecord")) {
			generalRecord = ES2.Load<int>("generalRecord");
		}
		else {
			generalRecord = 1;
		}
		
		if (ES2.Exists("generalRenewAmulets")) {
			generalRenewAmulets = ES2.Load<int>("generalRenewAmulets");
		}
		else {
			generalRenewAmulets = 1;
		}

		if (ES2.Exists("generalVolumeFX")) {
			soundVolumeFX_Full = ES2.Load<float>("generalVolumeFX");
		} else {
			soundVolumeFX_Full = 1.0f;
		}

		if (ES2.Exists("generalVolumeMusic")) {
			soundVolumeMusic_Full = ES2.Load<float>("generalVolumeMusic");
		} else {
			soundVolumeMusic_Full = 1.0f;
		}
		// Half of the saved music volume, used to duck music during special modes and the
		// extra-time window.
		soundVolumeMusic_Half = soundVolumeMusic_Full * 0.5f;

		AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
		AudioController.SetCategoryVolume("FX", soundVolumeFX_Full);
		AudioController.SetCategoryVolume("UI", soundVolumeFX_Full);
		
		// Loads the high score and games count that some missions compare against.
		loadStats();
		
		// Inspector playtime is kept as the round length, used to restore playtime and to compute
		// bar ratios and time played.
		originalPlaytime = playtime;
		
		timeUntilSuggest = waitUntilSuggestTile;
		
		uiAtlas1 = RefUIAtlas1.gameObject.GetComponent<UIAtlas>();
		fontAtlas1 = RefFontAtlas1.gameObject.GetComponent<UIAtlas>();
		
		// Builds the plain label pool; every label starts free and hidden, at 1.2 scale.
		scoretextIndexes = new bool[amountScoretextObjects];
		scoretextObjects = new GameObject[amountScoretextObjects];
		for (int i = 0; i < amountScoretextObjects; i++) {
			scoretextIndexes[i] = true;
			scoretextObjects[i] = NGUITools.AddChild(groupGameplayScoretext, txtScore);
			scoretextObjects[i].transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
			NGUITools.SetActive (scoretextObjects[i], false);
		}
		
		// Same for the bonus-shape labels, at 0.8 scale.
		scoretextBonusIndexes = new bool[amountScoretextBonusObjects];
		scoretextBonusObjects = new GameObject[amountScoretextBonusObjects];
		for (int i = 0; i < amountScoretextBonusObjects; i++) {
			scoretextBonusIndexes[i] = true;
			scoretextBonusObjects[i] = NGUITools.AddChild(groupGameplayScoretext, txtScoreBonus);
			scoretextBonusObjects[i].transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
			NGUITools.SetActive (scoretextBonusObjects[i], false);
		}		
		
		// Default threshold. The listed device codes also shift UI elements by deviceOffset: 4, 5,
		// 107, 108 and 142 by 32, and 110 and 132 by 20. Both threshold values are 20, so only the
		// offset differs with the defaults.
		dragThreshold = dragThresholdiPhone;
		
		if (generalDevice == 4 || generalDevice == 5 || generalDevice == 107 || generalDevice == 108) {
			deviceOffset = 32;
			dragThreshold = dragThresholdiPad;
		} else if (generalDevice == 142) {
			deviceOffset = 32;
			dragThreshold = dragThresholdiPad;
		} else if(generalDevice == 110 ) {
			deviceOffset = 20;
			dragThreshold = dragThresholdiPad;
		} else if(generalDevice == 132 ) {
			deviceOffset = 20;
			dragThreshold = dragThresholdiPad;
		}
		// Completion distance: with threshold 20 a drag must pass 26 units to complete a move.
		dragBorderValue = dragThreshold + 6.0f;
		
		// Loads the atlas variant from Resources/UI/<prefix>/ and sets it as the replacement of
		// the reference atlas, so widgets using the reference draw from the loaded variant; the
		// fonts below are switched the same way.
		GameObject uiAtlasPrefab1 = Resources.Load("UI/" + genUIPrefix + "/UIAtlas-" + genUIPrefix, typeof(GameObject)) as GameObject;
		uiAtlas1.replacement = uiAtlasPrefab1.GetComponent<UIAtlas>();
		
		GameObject fontAtlasPrefab1 = Resources.Load("UI/" + genUIPrefix + "/FontAtlas1-" + genUIPrefix, typeof(GameObject)) as GameObject;
		fontAtlas1.replacement = fontAtlasPrefab1.GetComponent<UIAtlas>();
		
		GameObject hoboFontAtlasPrefab1 = Resources.Load("UI/" + genUIPrefix + "/HoboSize2-" + genUIPrefix, typeof(GameObject)) as GameObject;
		RefHoboSize2.replacement = hoboFontAtlasPrefab1.GetComponent<UIFont>();
		
		GameObject signikaFontAtlasPrefab1 = Resources.Load("UI/" + genUIPrefix + "/SignikaSize1-" + genUIPrefix, typeof(GameObject)) as GameObject;
		RefSignikaSize1.replacement = signikaFontAtlasPrefab1.GetComponent<UIFont>();
		
		GameObject signikaFontAtlasPrefab2 = Resources.Load("UI/" + genUIPrefix + "/SignikaSize2-" + genUIPrefix, typeof(GameObject)) as GameObject;
		RefSignikaSize2.replacement = signikaFontAtlasPrefab2.GetComponent<UIFont>();

		// After the swap, widgets are resized through MakePixelPerfect and textures no longer
		// referenced are released.
		UIRoot.Broadcast("MakePixelPerfect");
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Sends the round analytics event, lays out the particle grid and then either starts the first
	/// tutorial on a fixed board (state 5) or shows the menu (state 0).
	/// </summary>
	void Start() {
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		Plugin.sendFlurry("Game_Mode_1", flurryParams);
		
		// Opposite corner of the board; with 40-unit tiles it lies 320 to the right of and 320
		// below leftTopCorner.
		rightBottomCorner = new Vector3(leftTopCorner.x + tilesX * tileSizeX, leftTopCorner.y - tilesY * tileSizeY, leftTopCorner.z);
		// The gem counter group is shifted by deviceOffset like the other bottom-left UI.
		groupIngameGem.transform.localPosition = new Vector3(groupIngameGem.transform.localPosition.x + deviceOffset, groupIngameGem.transform.localPosition.y, groupIngameGem.transform.localPosition.z);
		
		//INIT PARTICLE EFFECTS ARRAY
		tileParticles = new GameObject[tilesX, tilesY];
		
		//CREATE ALL STARFIELD TILES
		for (int i=0; i < tilesY; i++) {
			for (int j=0; j < tilesX; j++) {
				// Particle for cell (j, i) sits at the same position as that cell's tile.
				tileParticles[j, i] = createTileParticle(new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z));
			}
		}
		
		// First launch: tutorial 1 runs on a fixed board that is shown at once.
		if (_scriptTutorial.tutorial1Complete == 0) {//Tutorial
			gameState = 5;
			resetVariables();
			
			initTilesTutorial(1);

			_scriptAnimationsSinglePlayer.blackTransitionTutorialFadeIn();
        } else { //No Tutorial
			gameState = 0;
			_scriptAnimationsSinglePlayer.initData();
			
			_scriptAnimationsSinglePlayer.blackTransitionFadeIn();
		}
	}

	
	/// <summary>
	/// Returns every per-round field to its starting value. playClicked and firstGameAfterTutorial
	/// call it before a round; the base multiplier comes from the level manager.
	/// </summary>
	void resetVariables() {
		score = 0;
		scoreMultiplier = _scriptLevelManager.generalMultiplier;
		boostMultiplier = 0;
		magicianMultiplier = 0;
		specialDoublePointsMultiplier = 1;

		currentBonusTiles = 0;
		currentSpecialTiles = 0;
		gamemodeBeforePause = 0;
		leveledUp = false;

		tilesAreAnimating = false;
		
		// Labels go back to zero score, x1 multiplier and zero gems.
		labelGameScore.text = "0000000";
		labelGameMultiplier.text = "x1";
		ingameGemLabel.GetComponent<UILabel>().text = "0";
		
		// Restores the round length after bought or bonus seconds changed it.
		playtime = originalPlaytime;
		labelGameTime.text = playtime.ToString();
		timeUntilSuggest = waitUntilSuggestTile;

        // Time bar full, normal sprite, and the colour tween that flashes it in the last seconds
        // switched off.
        barGameTimeSlider.sliderValue = 1.0f;
		barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTime";
		barGameTimeForeground.GetComponent<TweenColor> ().Reset();
		barGameTimeForeground.GetComponent<TweenColor> ().enabled = false;
		
		newHighScore = false;

		tilesAlreadyChecked = false;
		
		amountMatches = 0;
		amountBonusGems = 0;
		amountBonusLShapes = 0;
		amountBonusTShapes = 0;
		amountBonusXShapes = 0;
		amountSpecialSameColored = 0;
		amountSpecialQuestion = 0;
		amountSpecialBombMode = 0;
        amountSpecialStarMode = 0;
        amountSpecialLineMode = 0;
        amountSpecialGems = 0;
		
		// Frees all four mode icon slots.
		ingameSpecialModeIconIndexes = new int[] {0, 0, 0, 0};
		
		lastFallDirection = 3;
		timeToTopbarChange = 0;

		// Mode durations restored here to undo the +4 seconds of boost 7 from the previous round.
		specialDoublePointsDuration = GlobalVars.TIME_SPECIAL_DOUBLEPOINTS;
		specialBombModeDuration = GlobalVars.TIME_SPECIAL_BOMB_MODE;
		specialStarModeDuration = GlobalVars.TIME_SPECIAL_STAR_MODE;
		specialLineModeDuration = GlobalVars.TIME_SPECIAL_LINE_MODE;

        specialDoublePointsActive = false;
        specialDoublePointsTimeLeft = 0;
        specialBombModeActive = false;
        specialBombModeTimeLeft = 0;
		specialStarModeActive = false;
		specialStarModeTimeLeft = 0;
		specialLineModeActive = false;
		specialLineModeTimeLeft = 0;

		// Clears any drag left over from the previous round.
		dragging = false;
		idle = true;
		dragLocked = false;
		draggedTile = null;
		draggedTileScript = null;
		draggingDown = false;
		draggingLeft = false;
		draggingRight = false;
		draggingTop = false;
		dragStartPos = new Vector3(0, 0, 0);

		tilesReady = false;
		canDragTop = false;
		canDragRight = false;
		canDragDown = false;
		canDragLeft = false;

		thirdTileX = -1;
		thirdTileY = -1;
		// Both gates must be true or deleteAndCreateBlocks does nothing, so they start open.
		specialFxDone = true;
		specialTilesDone = true;
		notificationActive = false;
		
		// Boost used-flags are cleared for the new round.
		_scriptBoostItemHandler.boost1Used = false;
		_scriptBoostItemHandler.boost2Used = false;
		_scriptBoostItemHandler.boost3Used = false;
		
		// Board lifted 320 above its resting y of 0 so that gameStart can drop it in.
		ingameMarbles.transform.localPosition = new Vector3(-160.0f, 320.0f, 18.0f);
		
		AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
		AudioController.SetCategoryVolume("FX", soundVolumeFX_Full);
		AudioController.SetCategoryVolume("UI", soundVolumeFX_Full);
		
		amuletExtraMovesLeft = 0;
		
		// Each round starts with the base extra-time price and no time bought.
		_scriptShopItemManager.extraTimePrice = GlobalVars.EXTRA_TIME_START_PRICE;
		amountExtraTimeBought = 0;
	}
	
	/// <summary>
	/// Applies the boosts that act before the board exists, then runs the gameStart coroutine.
	/// isBoostActive returns a slot number above 0 when that boost is selected, and useBoost is
	/// called with that slot.
	/// </summary>
	public void startTheGame() {
		if (generalRecord == 1 && Everyplay.SharedInstance.IsSupported()) {
			if (!firstGameAfterTutorial1) { //First game after tutorial is not recorded, that's been made already
				Everyplay.SharedInstance.StartRecording();
			}
		}
		
		// Resets the time bar colour, sprite and fill, and stops the screen from sleeping during
		// play.
		barGameTimeForeground.GetComponent<UISlicedSprite> ().color = GlobalVars.COLOR_FULL;
		barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTime";
		barGameTimeSlider.sliderValue = 1.0f;
		Screen.sleepTimeout = -1;
		
		_scriptAnimationsSinglePlayer.showBottombar();
		NGUITools.SetActive(btnPause, true);
		
		int bi = 0;
		// Boost 1 adds five seconds: 60 becomes 65. Because enableGamePlay only starts the bar
		// tween when playtime is at most originalPlaytime, the bar stays full until Countdown
		// brings playtime back to 60.
		if ((bi = _scriptBoostItemHandler.isBoostActive(1)) > 0) {
			_scriptBoostItemHandler.useBoost(bi);
			playtime += 5;
			labelGameTime.text = playtime.ToString();
		}
		
		bi = 0;
		// Boost 3 raises the multiplier by 3; Countdown removes it after ten seconds.
		if ((bi = _scriptBoostItemHandler.isBoostActive(3)) > 0) {
			_scriptBoostItemHandler.useBoost(bi);
			boostMultiplier = 3;
			updateScoreMultiplier();
		}
		
		bi = 0;
		// Boost 7 lengthens all four timed modes by 4 seconds for this round.
		if ((bi = _scriptBoostItemHandler.isBoostActive(7)) > 0) {
			_scriptBoostItemHandler.useBoost(bi);
			specialDoublePointsDuration += 4;
			specialBombModeDuration += 4;
			specialStarModeDuration += 4;
			specialLineModeDuration += 4;
		}
		
		bi = 0;
		// Boost 8 swaps in the tile table with more bonus tiles; without it the standard table is
		// used.
		if ((bi = _scriptBoostItemHandler.isBoostActive(8)) > 0) {
			_scriptBoostItemHandler.useBoost(bi);
			tileProbabilities = tileBetterProbabilities;
		} else {
			tileProbabilities = tileStandardProbabilities;
		}
		
		StartCoroutine("gameStart");
	}
	
	/// <summary>
	/// Counts down 3-2-1, builds the board, drops it in, fires mission trigger 1 and star mode from
	/// boost 6, then starts the timer unless a tutorial takes over.
	/// </summary>
	IEnumerator gameStart() {
		bool tutorialActive = false;
		// A tutorial runs instead of normal play when tutorial 2 is pending (and this is not the
		// first game after tutorial 1) or when tutorial 4 is running (tutorialActive 100).
		if (
			(!firstGameAfterTutorial1 && _scriptTutorial.tutorial2Complete == 0) ||
			(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
		) {
			tutorialActive = true;
		}

		// Short pause before the first count, then one second per number.
		yield return new WaitForSeconds(0.25f);

		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "3";
		ActiveAnimation.Play(labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);		
		yield return new WaitForSeconds(1.0f);
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "2";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);		
		yield return new WaitForSeconds(1.0f);
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "1";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);		
		yield return new WaitForSeconds(1.0f);
		
		// Tutorial rounds use the fixed board of mode 5; normal rounds use a random board.
		if (tutorialActive) {
			initTilesTutorial(5);
		} else {
			initTiles();
		}
		
		//PLAY ALL SPECIAL APPEAR FX
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				Tile thisScript = tiles [j, i].GetComponent<Tile> ();
				
				switch (thisScript.tileType) {
				case 20:
					thisScript.enableFX ();
					AudioController.Play ("special-appear");
					break;
				case 30:
					thisScript.enableFX ();
					AudioController.Play ("special-appear");
					break;
				case 40:
					thisScript.enableFX ();
					AudioController.Play ("special-appear");
					break;
				case 50:
					thisScript.enableFX ();
					AudioController.Play ("special-appear");
					break;
				case 60:
					thisScript.enableFX ();
					AudioController.Play ("special-appear");
					break;
				case 70:
					thisScript.enableFX ();
					AudioController.Play ("special-appear");
					break;
				default:
					break;
				}
			}
		}
		
		// Drops the board from y 320 to 0; allTilesAnimated sets tilesReady when the tween ends,
		// so no input or match check runs before the board lands.
		LeanTween.moveLocal(ingameMarbles, new Vector3(-160.0f, 0.0f, ingameMarbles.transform.localPosition.z), timeAnimBoardDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "allTilesAnimated", "onCompleteTarget", gameObject});
		
		if (!tutorialActive) {
			AudioController.Play("countdown2");
			labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = Localization.Localize("Play!");
			ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
			AudioController.PlayMusic("singleplayer");
		}

		// Menus and the pause button become usable once the board is placed.
		_scriptAnimationsSinglePlayer.animatingMenus = false;
		btnPause.GetComponent<UIButton> ().isEnabled = true;
		
		checkMissions(1, -1, 0);
		
		//CHANGE ICONS TO ACTIVE MODE
		_scriptBoostItemHandler.deactivateStartBoostIcons();
		
		//ACTIVATE SPECIAL BOOSTS
		int boostIndex = 0;
		// Boost 6 starts the round in star mode, with ducked music and the mode icon, just as
		// tapping a star tile would.
		if ((boostIndex = _scriptBoostItemHandler.isBoostActive(6)) > 0) {	//STARMODE
			_scriptBoostItemHandler.useBoost(boostIndex);
			amountSpecialStarMode++;
			if (AudioController.IsPlaying("singleplayer")) {
				AudioController.SetCategoryVolume("Music", soundVolumeMusic_Half);
			}
			AudioController.Play("special-active");
			specialStarModeActive = true;
			specialStarModeTimeLeft = specialStarModeDuration;
			StartCoroutine( showNotification(Localization.Localize("Star mode!")) );
			activateSpecialMode(2);
		}
		
		// In tutorial rounds the timer is started later by continueGameAfterTutorial2 or
		// continueGameAfterTutorial4.
		if (!tutorialActive) {
			enableGamePlay();
		}
	}

	
	
	/// <summary>
	/// Called once a second by InvokeRepeating during play. Advances the clock, the idle suggestion
	/// timer and the special-mode timers, then handles time-based events and the end of time.
	/// </summary>
	void Countdown() {
		playtime--;
		timeToTopbarChange++;

		// idle is false during a drag or move animation, which restarts the wait before a
		// suggestion.
		if (idle) {
			timeUntilSuggest--;
		} else {
			timeUntilSuggest = waitUntilSuggestTile;
		}
		
		// Double points ends quietly: multiplier back to 1 and its icon removed.
		if (specialDoublePointsActive) {
			specialDoublePointsTimeLeft		 -= 1;
			if (specialDoublePointsTimeLeft <= 0) {
				specialDoublePointsActive = false;
				specialDoublePointsMultiplier = 1;
				deactivateSpecialMode(4);
			}
		}
		
		// Bomb, star and line modes share the special-active loop and the ducked music, so expiry
		// stops the loop and restores full music volume.
		if (specialBombModeActive) {
			specialBombModeTimeLeft -= 1;
			if (specialBombModeTimeLeft <= 0) {
				if (AudioController.IsPlaying("special-active")) {
					AudioController.Stop("special-active");
				}
				if (AudioController.IsPlaying("singleplayer")) {
				AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
			}
				deactivateSpecialMode(1);
				specialBombModeActive = false;
			}
		}
		
		if (specialStarModeActive) {
			specialStarModeTimeLeft -= 1;
			if (specialStarModeTimeLeft <= 0) {
				if (AudioController.IsPlaying("special-active")) {
					AudioController.Stop("special-active");
				}
				if (AudioController.IsPlaying("singleplayer")) {
				AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
			}
				deactivateSpecialMode(2);
				specialStarModeActive = false;
			}
		}
		
		if (specialLineModeActive) {
			specialLineModeTimeLeft -= 1;
			if (specialLineModeTimeLeft <= 0) {
				if (AudioController.IsPlaying("special-active")) {
					AudioController.Stop("special-active");
				}
				if (AudioController.IsPlaying("singleplayer")) {
				AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
			}
				deactivateSpecialMode(3);
				specialLineModeActive = false;
			}
		}
		
		// At zero, after tutorial 2 the player is offered extra time (state 7); before that the
		// round simply ends.
		if (playtime <= 0) {
			if (_scriptTutorial.tutorial2Complete == 1) {
				OpenMoreTimeWindow();
			} else {
				EndTheGame();
			}
		} else if (playtime == originalPlaytime) {
			barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTime";
			tweenTimeBar = LeanTween.value(this.gameObject, "animTimeBar", 1.0f, 0.0f, (float)playtime, new object[]{"useEstimatedTime", false});
		} else if (playtime == 10) {
			barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTimeRed";
			barGameTimeForeground.GetComponent<TweenColor> ().Reset();
			barGameTimeForeground.GetComponent<TweenColor> ().enabled = true;
			AudioController.Play("clockticking");
		} else if (playtime == 5) {
			StartCoroutine("gameEndCountdown");
		}
		
		// Boost 3 lasts ten seconds of play: with originalPlaytime 60 the extra multiplier ends at
		// playtime 50.
		if (_scriptBoostItemHandler.selectedBoost1 == 3 || _scriptBoostItemHandler.selectedBoost2 == 3 || _scriptBoostItemHandler.selectedBoost3 == 3) {
			if (originalPlaytime - playtime == 10) {
				boostMultiplier = 0;
				updateScoreMultiplier();
			}
		}
		
		// The top bar changes every timeTopbarchange seconds while time remains, except in the
		// first game after tutorial 1.
		if (!firstGameAfterTutorial1 && timeToTopbarChange >= timeTopbarchange && playtime > 0) { //Change topbar
			timeToTopbarChange = 0;
			_scriptAnimationsSinglePlayer.changeMagician();
		}

		// After waitUntilSuggestTile idle seconds a possible move is highlighted; suggestMove
		// restarts the wait.
		if (timeUntilSuggest <= 0) {
			suggestMove();
		}
	}

	/// <summary>
	/// Suggestion timer alone, used during tutorial free play where the clock does not run.
	/// </summary>
	void TutorialCountdown() {
		if (idle) {
			timeUntilSuggest--;
		} else {
			timeUntilSuggest = waitUntilSuggestTile;
		}

		if (timeUntilSuggest <= 0) {
			suggestMove();
		}
	}

	/// <summary>
	/// Shared teardown for OpenMoreTimeWindow and EndTheGame: blocks pause, cancels any drag, stops
	/// the clock, the spoken countdown, the bar tween, the ticking sound and any move suggestion.
	/// </summary>
	void doEndGameStuff() {
		btnPause.GetComponent<UIButton> ().isEnabled = false;
		// resetDrag only acts when a drag is in progress, in which case it reads the current touch
		// to animate the line back.
		resetDrag();		
		CancelInvoke("Countdown");
		// The spoken countdown is only stopped when time was left, i.e. when the round ends before
		// the clock ran out.
		if (playtime > 0) {
			StopCoroutine("gameEndCountdown");
		}
		// Forced to zero, so the bar shows empty and SaveData adds originalPlaytime - 0 seconds to
		// time played.
		playtime = 0;
		
		labelGameTime.text = playtime.ToString();
		LeanTween.cancel(this.gameObject, tweenTimeBar);
		barGameTimeSlider.sliderValue = 0.0f;
		barGameTimeForeground.GetComponent<TweenColor> ().Reset();
		barGameTimeForeground.GetComponent<TweenColor> ().enabled = false;
		if (AudioController.IsPlaying("clockticking")) {
			AudioController.Stop("clockticking");

		}

		//Stop tileSuggestion
		StopTileSuggestion();
	}

	/// <summary>
	/// Opens the buy-more-time window (state 7): pauses recording, tears down the round, pauses FX
	/// and ducks music until ContinueWithExtraTime resumes them.
	/// </summary>
	void OpenMoreTimeWindow() {
		if (generalRecord == 1) {
			if (Everyplay.SharedInstance.IsRecording()) {
				Everyplay.SharedInstance.PauseRecording();
			}
		}

		gameState = 7;
		doEndGameStuff();

		AudioController.PauseCategory("FX", 0.0f);
		if (AudioController.IsPlaying("singleplayer")) {
			AudioController.SetCategoryVolume("Music", soundVolumeMusic_Half);
		}
		
		StartCoroutine(_scriptAnimationsSinglePlayer.animateWindowBuyMoreTime());
	}

	/// <summary>
	/// Only acts in state 7. Gives 12 seconds, restores the bar, audio and recording, fires mission
	/// trigger 12 and restarts the clock; the bar restarts at 12/60 = 0.2 of its length through
	/// createNewTimeTween.
	/// </summary>
	public void ContinueWithExtraTime() {
		if (gameState == 7) {
			// Counted for set 8 mission 1, which needs at least one purchase.
			amountExtraTimeBought++;
			playtime = 12;
			labelGameTime.text = playtime.ToString();

			AudioController.Play("countdown2");
			labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = Localization.Localize("Play!");
			ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
			barGameTimeForeground.GetComponent<UISlicedSprite> ().color = GlobalVars.COLOR_FULL;
			barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTime";
			barGameTimeForeground.GetComponent<TweenColor> ().Reset();
			barGameTimeForeground.GetComponent<TweenColor> ().enabled = false;

			AudioController.UnpauseCategory("FX", 0.0f);
			if (AudioController.IsPlaying("singleplayer")) {
				AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
			}
			
			btnPause.GetComponent<UIButton> ().isEnabled = true;

			if (generalRecord == 1) {
				if (Everyplay.SharedInstance.IsPaused()) {
					Everyplay.SharedInstance.ResumeRecording();
				}
			}
			
			checkMissions(12, -1, 0);
			StartCoroutine("createNewTimeTween");
			gameState = 1;
			// doEndGameStuff cancelled Countdown, so it is scheduled again with its first tick one
			// second from now.
			InvokeRepeating("Countdown", 1, 1);
		}
	}
	
	/// <summary>
	/// Ends the clock for good (state 3). With boost 5 the player then gets three more matches in
	/// state 6; otherwise gameEndChecks resolves the board and saves.
	/// </summary>
	public void EndTheGame() {
		if (generalRecord == 1) {
			// Recording may have been paused when the extra-time window opened.
			if (Everyplay.SharedInstance.IsPaused()) {
				Everyplay.SharedInstance.ResumeRecording();
			}
		}
		
		gameState = 3;
		doEndGameStuff();

		// All mode icons are hidden and their slots freed.
		ingameSpecialModeIconIndexes = new int[] {0, 0, 0, 0};
		ingameSpecialModeIcons[0].SetActive(false);
		ingameSpecialModeIcons[1].SetActive(false);
		ingameSpecialModeIcons[2].SetActive(false);
		ingameSpecialModeIcons[3].SetActive(false);

		if (AudioController.IsPlaying("singleplayer")) {
			AudioController.StopMusic (2f);
		}
		if (AudioController.IsPlaying("clockticking")) {
			AudioController.Stop("clockticking");
		}

		int bi = 0;
		// Boost 5 is only consumed here, when time has actually run out.
		bi = _scriptBoostItemHandler.isBoostActive(5);
		if (bi > 0) {
			_scriptBoostItemHandler.useBoost(bi);
			StartCoroutine("activateExtraMoves");
		} else {
			if (AudioController.IsPlaying("sparkling")) {
				AudioController.Stop("sparkling");
			}
			StartCoroutine("gameEndChecks");
		}
	}
	
	/// <summary>
	/// After two seconds switches to state 6, where Update accepts moves again without a clock;
	/// fullDrag counts the three matches down and ends the round after the third.
	/// </summary>
	IEnumerator activateExtraMoves() {
		yield return new WaitForSeconds (2.0f);
		StartCoroutine( showNotification(Localization.Localize("Do 3 matches!")) );
		amuletExtraMovesLeft = 3;
		gameState = 6;
	}

	/// <summary>
	/// Resolves the board after play: waits for it to settle, clears remaining matches, then fires
	/// the leftover specials one per pass. When a pass finds neither, it counts the game, saves and
	/// fades to the end screen.
	/// </summary>
	IEnumerator gameEndChecks() {
		yield return new WaitForSeconds (0.5f);

		bool allDone = false;
		bool messageShown = false;

		while (!allDone) {
			bool tilesAnimating = false;
			// Any tile mid-tween makes this pass wait; the break only leaves the inner loop, which
			// is enough to set the flag.
			for (int i = 0; i < tilesY; i++) {
				for (int j = 0; j < tilesX; j++) {
					if (tiles[i,j] != null) {
						Tile tileS = tiles[i,j].GetComponent<Tile>();
						if (tileS.isAnimating) {
							tilesAnimating = true;
							break;
						}
					}
				}
			}

			bool specialsFound = false;
			// Only resolves on a settled board with no pending effect or merge; otherwise it waits
			// a frame and tries again.
			if (idle && tilesReady && specialFxDone && specialTilesDone && !tilesAnimating) {
				// Pending matches are cleared first; specials are only fired once hasMatches finds
				// none.
				if (hasMatches()) {
					if (specialTilesDone && specialFxDone) {
						deleteAndCreateBlocks();
					}
				} else {
					// specialsFound blocks further specials in this pass, so one special fires per
					// pass and the outer loop comes back a frame later for the next one.
					for (int i=0; i < tilesY; i++) {
						for (int j=0; j < tilesX; j++) {
							Tile tileS = tiles[i,j].GetComponent<Tile>();

							// The finale banner shows once, before the first special fires, and
							// the coroutine waits for it to finish.
							if (tileS.tileType >= 20 && !messageShown) {
								messageShown = true;
								yield return StartCoroutine(showNotification(Localization.Localize("Grande Finale!")));
								checkMissions(11, -1, 0);
							}

							// A leftover question tile always gives points, never gems, time or
							// double points.
							if (tileS.tileType == 20 && !specialsFound) {
								specialsFound = true;
								yield return new WaitForSeconds (0.5f);
								AudioController.Play("special");
								deleteTiles[tileS.posX,tileS.posY] = 1;
								tileS.deleteTile();
								
								int pointMultiplier = 1;
								switch (RandomNumber(pointsProbabilities)) {
								case 0:
									pointMultiplier = 1;
									break;
								case 1:
									pointMultiplier = 2;
									break;
								case 2:
									pointMultiplier = 3;
									break;
								}
								
								// Example: draw 2 gives pointMultiplier 3; with scoreMultiplier 2
								// and double points off that is POINTS_QUESTION_MARK * 6.
								float points = GlobalVars.POINTS_QUESTION_MARK * pointMultiplier * scoreMultiplier * specialDoublePointsMultiplier;
								createScoreText(tileS.posX, tileS.posY, "+" + points, 0);
								increaseScore(points);
								
								StartCoroutine( showNotification("+" + points + " " + Localization.Localize("points") + "!") );
								AudioController.Play("special-good");

								deleteAndCreateBlocks();
							} else if (tileS.tileType == 30 && !specialsFound) {
								specialsFound = true;
								yield return new WaitForSeconds (0.5f);
								specialSameColored(tiles[i,j],tiles[i,j].GetComponent<tk2dSpriteAnimator>().CurrentFrame);
							} else if (tileS.tileType == 40 && !specialsFound) {
								specialsFound = true;
								yield return new WaitForSeconds (0.5f);
								tileValues[tileS.posX,tileS.posY] = 41;
								thirdTileMoved(new int[]{tileS.posX,tileS.posY,1,41});
							} else if (tileS.tileType == 50 && !specialsFound) {
								specialsFound = true;
								yield return new WaitForSeconds (0.5f);
								tileValues[tileS.posX,tileS.posY] = 51;
								thirdTileMoved(new int[]{tileS.posX,tileS.posY,1,51});
							} else if (tileS.tileType == 60 && !specialsFound) {
								specialsFound = true;
								yield return new WaitForSeconds (0.5f);
								tileValues[tileS.posX,tileS.posY] = 61;
								thirdTileMoved(new int[]{tileS.posX,tileS.posY,1,61});
							} else if (tileS.tileType == 70 && !specialsFound) {
								specialsFound = true;
								yield return new WaitForSeconds (0.5f);
								AudioController.Play("special");
								deleteTiles[tileS.posX,tileS.posY] = 1;
								tileS.deleteTile();
								
								int gemAmount = 50;
								
								// The gem icon comes from the CFX pool, flies from the tile to
								// below the bottom-left cell, and animGemTextDone hides it at the
								// end; addCollectedGems counts the gems after the flight.
								GameObject gemIcon = CFX_SpawnSystem.GetNextObject (scoreGemIcon, true);
								gemIcon.transform.parent = groupBottomLeftElements.transform;
								gemIcon.transform.localScale = new Vector3(0.6f,0.6f,0.6f);
								gemIcon.transform.localPosition = new Vector3(deviceOffset + gridPositions[tileS.posX, tileS.posY].x, gridPositions[tileS.posX, tileS.posY].y, gridPositions[tileS.posX, tileS.posY].z);
								NGUITools.SetActive(gemIcon, true);
								
								LeanTween.moveLocal(gemIcon, new Vector3(deviceOffset + gridPositions[0, tilesY - 1].x - 10.0f, gridPositions[0, tilesY - 1].y - 60.0f, gridPositions[0, tilesY - 1].z), timeGemFly, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "animGemTextDone", "onCompleteTarget", gameObject, "onCompleteParam", gemIcon});
								
								StartCoroutine(addCollectedGems(gemAmount));
								StartCoroutine( showNotification("+" + gemAmount + " " + Localization.Localize("gems") + "!") );
								AudioController.Play("special-good");

								deleteAndCreateBlocks();
							}
						}
					}

					if (!specialsFound) {
						allDone = true;
					}
				}
			}

			// Update only refreshes labels in states 1, 5 and 6, so the score label is refreshed
			// here in state 3.
			labelGameScore.text = score.ToString("0000000");

			yield return null;
		}
		
		oneGamePlayed = true;
		
		// Raised before trigger 2 so that games-count missions include this round.
		stats1PM2GamesCount++;

		checkMissions(2, -1, 0);
		
		yield return new WaitForSeconds (0.5f);
		// Half a second after the last special, the round's results are written to storage.
		SaveData();
		
		_scriptAnimationsSinglePlayer.calculationsSkipped = false;
		// Returns every tile to the pool and hides the in-round UI.
		deleteVisibleTiles();
		
		NGUITools.SetActive(barGameTime, false);
		NGUITools.SetActive(barGameTimeForeground, false);
		NGUITools.SetActive(labelGameTimeGO, false);
		NGUITools.SetActive(btnPause, false);
		// Restores the sleep timeout that was saved before play.
		Screen.sleepTimeout = screenSleepTimeOut;

		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		flurryParams.Add("Score", score.ToString());
		flurryParams.Add("Earned gems", amountSpecialGems.ToString());
		flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
		Plugin.sendFlurry("End_Game", flurryParams);
		
		// Fades to the end-of-round screen.
		_scriptAnimationsSinglePlayer.blackWindowsFadeIn("EndGamePlay");
	}
	
	/// <summary>
	/// Plays 5 to 1 and "Time Up!" with the countdown animation in reverse. Each step bails out if
	/// the round already ended or time rose back above 5, e.g. after a question tile's +5 seconds.
	/// </summary>
	IEnumerator gameEndCountdown() {
		if (gameState == 3 || (gameState == 1 && playtime > 5)) {
			yield break;
		}
		
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "5";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
		yield return new WaitForSeconds (1.0f);
		
		if (gameState == 3 || (gameState == 1 && playtime > 5)) {
			yield break;
		}
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "4";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
		yield return new WaitForSeconds (1.0f);
		
		if (gameState == 3 || (gameState == 1 && playtime > 5)) {
			yield break;
		}
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "3";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
		yield return new WaitForSeconds (1.0f);
		
		if (gameState == 3 || (gameState == 1 && playtime > 5)) {
			yield break;
		}
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "2";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
		yield return new WaitForSeconds (1.0f);
		
		if (gameState == 3 || (gameState == 1 && playtime > 5)) {
			yield break;
		}
		AudioController.Play("countdown1");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = "1";
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
		yield return new WaitForSeconds (1.0f);
		AudioController.Play("countdown2");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = Localization.Localize("Time Up!");
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
		yield return new WaitForSeconds (1.0f);
	}
	
	/// <summary>
	/// Handles the back key, then in states 1, 5 and 6 refreshes labels, snaps settled tiles to
	/// their cells, runs the match and reshuffle check and moves the dragged line.
	/// </summary>
	void Update() {
		// The back key closes the top-most popup first, then pauses, resumes or steps back through
		// menu views, depending on gameState and currentView.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (_scriptAnimationsSinglePlayer.popupMessage.GetComponent<PopupMessage>().getErrorWww() == true) {
				_scriptAnimationsSinglePlayer.popupMessage.GetComponent<PopupMessage>().closeClicked();
			} else if (_scriptShopItemManager.getPopupNoGemsOpen() == true) {
				_scriptShopItemManager.closePopupNoGems();
			} else if (_scriptLevelManager.getPopupLevelUpOpen() == true) {
				_scriptLevelManager.levelupCloseClicked();
			} else if (gameState == 1 || gameState == 6) {
				pauseClicked();
			} else if (gameState == 2) {
				if (_scriptAnimationsSinglePlayer.popupExitOpened == true) {
					_scriptAnimationsSinglePlayer.exitNoClicked();
				} else {
					pauseResumeClicked();
				}
			} else if (gameState == 0 && _scriptTutorial.tutorialActive != 100 && _scriptTutorial.tutorialActive != 90) {
				if (_scriptAnimationsSinglePlayer.currentView == 0) {
					_scriptAnimationsSinglePlayer.homeClicked();
				} else if (_scriptAnimationsSinglePlayer.currentView == 1) {
					_scriptAnimationsSinglePlayer.backClicked();
				} else if (_scriptAnimationsSinglePlayer.currentView == 2) {
					_scriptAnimationsSinglePlayer.statisticsCloseClicked();
				} else if (_scriptAnimationsSinglePlayer.currentView == 3) {
					_scriptAnimationsSinglePlayer.missionsCloseClicked();
				} else if (_scriptAnimationsSinglePlayer.currentView == 4) {
					_scriptAnimationsSinglePlayer.shopCloseClicked();
				} else if (_scriptAnimationsSinglePlayer.currentView == 5) {
					_scriptAnimationsSinglePlayer.shopToPage1Clicked();
				}
			} else if (gameState == 7) {
				if (_scriptAnimationsSinglePlayer.currentView == 4) {
					_scriptAnimationsSinglePlayer.shopCloseClicked();
				} else if (_scriptAnimationsSinglePlayer.currentView == 5) {
					_scriptAnimationsSinglePlayer.shopToPage1Clicked();
				} else {
					_scriptAnimationsSinglePlayer.closeBuyMoreTimeClicked();
				}
			}
		}
		
		if (gameState == 1 || gameState == 5 || gameState == 6) {
			labelGameTime.text = playtime.ToString();
			labelGameScore.text = score.ToString("0000000");
			
			tilesAreAnimating = false;
			tmpTileScript = null;
			// Runs before the drag code below: tiles moved by the finger are put back on their
			// cells here and moved again each frame, while tiles mid-tween keep the position their
			// tween gives them.
			for (int i = 0; i < tilesY; i++) {
				for (int j = 0; j < tilesX; j++) {
					tmpTileScript = tiles[j,i].GetComponent<Tile>();
					if (!tmpTileScript.isAnimating) {
						tmpTileScript.transform.localPosition = gridPositions[j,i];
					} else {
						tilesAreAnimating = true;
					}
				}
			}
			
			/* CHECK GRID FOR MATCHES */
			if (idle && tilesReady && specialFxDone && specialTilesDone && !tilesAreAnimating && !tilesAlreadyChecked) {
				// The sparkling loop keeps running while any bonus or special tile is on the
				// board.
				if (currentBonusTiles > 0 || currentSpecialTiles > 0) {
					if (!AudioController.IsPlaying("sparkling")) {
						AudioController.Play("sparkling");
					}
				}
				
				// A match on the settled board, e.g. made by a refill, is marked and removed
				// straight away.
				if (hasMatches()) {
					if (specialTilesDone && specialFxDone) {
						deleteAndCreateBlocks();
					}
				} else {
					// No two adjacent cells share a value, so no move is possible: the board is
					// rebuilt, with tilesReady false until the new board has landed.
					if (!canMakeMoves()) {
						tilesReady = false;
						ReShuffle();
					} else {
						// Board is stable and has moves; the scan is skipped until
						// deleteAndCreateBlocks or ReShuffle clear the flag.
						tilesAlreadyChecked = true;
					}
				}
			}
			
			//DRAG & DROP
			if (Input.touchCount > 0) {
				// A new touch is accepted only while the board is settled and no effect or merge
				// is pending.
				if (Input.GetTouch(0).phase == TouchPhase.Began && idle && tilesReady && specialFxDone && specialTilesDone) {
					clickedObject = null;
					clickedObject = GetTouchedGameObject(Input.GetTouch(0));
					if (clickedObject != null) {
						// Layer 10 starts a drag unless the tile is moving or already marked for
						// removal.
						if(clickedObject.layer == 10) {	//LAYER: TILE
							draggedTileScript = clickedObject.GetComponent<Tile>();
							if ((draggedTileScript.isAnimating == false) && (draggedTileScript.isDeleted == false)) {
								dragging = true;
								draggedTile = clickedObject;
								dragStartPos = draggedTile.transform.localPosition;
								// The same rule gives both directions on an axis: a tile on the
								// board edge of that axis cannot be dragged along it.
								canDragTop = (draggedTileScript.posY > 0 && draggedTileScript.posY < (tilesY - 1)) ? true : false;
								canDragDown = (draggedTileScript.posY < (tilesY - 1) && draggedTileScript.posY > 0) ? true : false;
								canDragRight = (draggedTileScript.posX < (tilesX - 1) && draggedTileScript.posX > 0) ? true : false;
								canDragLeft = (draggedTileScript.posX > 0 && draggedTileScript.posX < (tilesX - 1)) ? true : false;
							} else {
								draggedTileScript = null;
								draggedTile = null;
								clickedObject = null;
								dragging = false;
							}
						} else if(clickedObject.layer == 11) {	//LAYER: SPECIAL 
							// Layer 11 fires the tapped special at once, dispatched on its type.
							int tileType = clickedObject.GetComponent<Tile>().tileType;
							
							if (tileType == 20) {
								specialQuestion(clickedObject);
							} else if (tileType == 30) {
								specialSameColored(clickedObject, clickedObject.GetComponent<tk2dSpriteAnimator>().CurrentFrame);
							} else if (tileType == 40) {
								specialBombMode(clickedObject);
							}  else if (tileType == 50) {
								specialStarMode(clickedObject);
							} else if (tileType == 60) {
								specialLineMode(clickedObject);
							} else if (tileType == 70) {
								specialGems(clickedObject);
							}
							StopTileSuggestion();
						} else if(clickedObject.layer == 12) {	//LAYER: TILES LOCKED
							// Layer 12 tiles cannot be dragged.
							draggedTileScript = null;
							draggedTile = null;
							clickedObject = null;
							dragging = false;
						}
					}
				} else if (Input.GetTouch(0).phase == TouchPhase.Canceled || Input.GetTouch(0).phase == TouchPhase.Ended) {
					// Lifting or cancelling the touch before a move completes animates the line
					// back.
					resetDrag();
				}
			}
			
			if (draggedTile != null && dragging) {
				// idle stays false for the whole drag, which holds back match checks and restarts
				// the suggestion wait.
				idle = false;
				dragPos = new Vector3(0,0,0);
				dragPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
				
				// CHECK IF DRAG LOCK IS READY WITH FREEZE STUFF
				if (!dragLocked) {
					if (canDragRight && dragPos.x > (dragStartPos.x + dragThreshold)) {
						draggingRight = true;
						dragLocked = true;
					} else if (canDragLeft && dragPos.x < (dragStartPos.x - dragThreshold)) {
						draggingLeft = true;
						dragLocked = true;
					} else if (canDragTop && dragPos.y > (dragStartPos.y + dragThreshold)) {
						draggingTop = true;
						dragLocked = true;
					} else if (canDragDown && dragPos.y < (dragStartPos.y - dragThreshold)) {
						draggingDown = true;
						dragLocked = true;
					}
				}
				
				if (!(draggingDown || draggingLeft || draggingRight || draggingTop)) {
					dragLocked = false;
				}
				
				// Locked right: pulling back past the start is clamped to it, passing
				// dragBorderValue completes the move through fullDrag, and in between the dragged
				// tile and every tile to its right follow the finger one tileSizeX apart.
				if (canDragRight && draggingRight) {
					if (dragPos.x < dragStartPos.x) {
						dragPos.x = dragStartPos.x;
					} else if (dragPos.x >= (dragStartPos.x + dragBorderValue)) {
						dragPos.x = dragStartPos.x + tileSizeX;
						fullDrag();
					} else {
						int positionCounter = 0;
						//MOVE TILES
						for (int i = draggedTileScript.posX; i < tilesX; i++) {
							tiles[i,draggedTileScript.posY].transform.localPosition = new Vector3(dragPos.x+positionCounter*tileSizeX, gridPositions[i,draggedTileScript.posY].y, gridPositions[i,draggedTileScript.posY].z);
							positionCounter++;
						}
					}
				} else if (canDragLeft && draggingLeft) {
					if (dragPos.x > dragStartPos.x) {
						dragPos.x = dragStartPos.x;
					} else if (dragPos.x <= (dragStartPos.x - dragBorderValue)) {
						dragPos.x = dragStartPos.x - tileSizeX;
						fullDrag();
					} else {
						int positionCounter = 0;
						//MOVE TILES
						for (int i = draggedTileScript.posX; i >= 0; i--) {
							tiles[i,draggedTileScript.posY].transform.localPosition = new Vector3(dragPos.x-positionCounter*tileSizeX, gridPositions[i,draggedTileScript.posY].y, gridPositions[i,draggedTileScript.posY].z);
							positionCounter++;
						}
					}
				} else if (canDragTop && draggingTop) {
					if (dragPos.y < dragStartPos.y) {
						dragPos.y = dragStartPos.y;
					} else if (dragPos.y >= (dragStartPos.y + dragBorderValue)) {
						dragPos.y = dragStartPos.y + tileSizeY;
						fullDrag();
					} else {
						int positionCounter = 0;
						//MOVE TILES
						for (int i = draggedTileScript.posY; i >= 0; i--) {
							tiles[draggedTileScript.posX,i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX,i].x, dragPos.y+positionCounter*tileSizeY, gridPositions[draggedTileScript.posX,i].z);
							positionCounter++;
						}
					}
					
				} else if (canDragDown && draggingDown) {
					if (dragPos.y > dragStartPos.y) {
						dragPos.y = dragStartPos.y;
					} else if (dragPos.y <= (dragStartPos.y - dragBorderValue)) {
						dragPos.y = dragStartPos.y - tileSizeY;
						fullDrag();
					} else {
						int positionCounter = 0;
						//MOVE TILES
						for (int i = draggedTileScript.posY; i < tilesY; i++) {
							tiles[draggedTileScript.posX,i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX,i].x, dragPos.y-positionCounter*tileSizeY, gridPositions[draggedTileScript.posX,i].z);
							positionCounter++;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Missing keys give 0 for both stats.
	/// </summary>
	void loadStats() {
		if (ES2.Exists("stats1PM2HighScore")) {
			stats1PM2HighScore = ES2.Load<float>("stats1PM2HighScore");
		} else {
			stats1PM2HighScore = 0;
		}
		if (ES2.Exists("stats1PM2GamesCount")) {
			stats1PM2GamesCount = ES2.Load<int>("stats1PM2GamesCount");
		} else {
			stats1PM2GamesCount = 0;
		}
	}
	
	/// <summary>
	/// Called once per finished round from gameEndChecks: grants magic points, updates the high
	/// score, steps the ad counter, adds this round's counters to the saved totals and pays out
	/// gems.
	/// </summary>
	void SaveData() {
		// Magic points are the round score plus the mission set reward points, e.g. 5000 + 300 =
		// 5300.
		_scriptLevelManager.addMagicPoints(score + _scriptMissionManager.missionSetRewardPoints);
		
		float tmpStats1PM2HighScore = 0.0f;
		if (ES2.Exists("stats1PM2HighScore")) {
			tmpStats1PM2HighScore = ES2.Load<float>("stats1PM2HighScore");
		}
		
		// The stored high score, not the in-memory one, decides newHighScore.
		if (score > tmpStats1PM2HighScore) {
			ES2.Save(score, "stats1PM2HighScore");
			stats1PM2HighScore = score;
			newHighScore = true;
		}
		
		int tmp_ud_ga = 0;
		
		// Key "ga" counts down one per game from GlobalVars.GAMES_BETWEEN_ADS; gamesBeforeAds gets
		// the lowered value, and at 0 or below the stored value goes back to the start. With 3: a
		// missing key gives 2, then 1, then 0, which stores 3 again.
		if (ES2.Exists("ga")) {
			tmp_ud_ga = ES2.Load<int>("ga");
		} else {
			tmp_ud_ga = GlobalVars.GAMES_BETWEEN_ADS;
		}
		tmp_ud_ga -= 1;
		_scriptAnimationsSinglePlayer.gamesBeforeAds = tmp_ud_ga;
		
		if (tmp_ud_ga <= 0) {
			ES2.Save(GlobalVars.GAMES_BETWEEN_ADS, "ga");
		} else {
			ES2.Save(tmp_ud_ga, "ga");
		}
		
		// The stored games count is raised here independently of the in-memory
		// stats1PM2GamesCount.
		if (ES2.Exists("stats1PM2GamesCount")) {
			int tmpStats1PM2GamesCount = ES2.Load<int>("stats1PM2GamesCount");
			ES2.Save(tmpStats1PM2GamesCount + 1, "stats1PM2GamesCount");
		} else {
			ES2.Save(1, "stats1PM2GamesCount");
		}
		
		// Time played adds originalPlaytime - playtime; playtime is already 0 here, so the full
		// round length is added.
		if (ES2.Exists("stats1PM2TimePlayed")) {
			int tmpStats1PM2TimePlayed = ES2.Load<int>("stats1PM2TimePlayed");
			ES2.Save(tmpStats1PM2TimePlayed + (originalPlaytime - playtime), "stats1PM2TimePlayed");
		} else {
			ES2.Save(originalPlaytime - playtime, "stats1PM2TimePlayed");
		}
		
		// Each counter below follows the same pattern: add this round's count to the stored total,
		// or store it as the first total.
		if (ES2.Exists("stats1PMatchCount")) {
			int tmpstats1PMatchCount = ES2.Load<int>("stats1PMatchCount");
			ES2.Save(tmpstats1PMatchCount + amountMatches, "stats1PMatchCount");
		} else {
			ES2.Save(amountMatches, "stats1PMatchCount");
		}
		
		if (ES2.Exists("stats1PBonusLCount")) {
			int tmpstats1PBonusLCount = ES2.Load<int>("stats1PBonusLCount");
			ES2.Save(tmpstats1PBonusLCount + amountBonusLShapes, "stats1PBonusLCount");
		} else {
			ES2.Save(amountBonusLShapes, "stats1PBonusLCount");
		}
		
		if (ES2.Exists("stats1PBonusTCount")) {
			int tmpstats1PBonusTCount = ES2.Load<int>("stats1PBonusTCount");
			ES2.Save(tmpstats1PBonusTCount + amountBonusTShapes, "stats1PBonusTCount");
		} else {
			ES2.Save(amountBonusTShapes, "stats1PBonusTCount");
		}
		
		if (ES2.Exists("stats1PBonusXCount")) {
			int tmpstats1PBonusXCount = ES2.Load<int>("stats1PBonusXCount");
			ES2.Save(tmpstats1PBonusXCount + amountBonusXShapes, "stats1PBonusXCount");
		} else {
			ES2.Save(amountBonusXShapes, "stats1PBonusXCount");
		}
		
		if (ES2.Exists("stats1PSpecialSameColored")) {
			int tmpstats1PSpecialSameColored = ES2.Load<int>("stats1PSpecialSameColored");
			ES2.Save(tmpstats1PSpecialSameColored + amountSpecialSameColored, "stats1PSpecialSameColored");
		} else {
			ES2.Save(amountSpecialSameColored, "stats1PSpecialSameColored");
		}
		
		if (ES2.Exists("stats1PSpecialQuestion")) {
			int tmpstats1PSpecialQuestion = ES2.Load<int>("stats1PSpecialQuestion");
			ES2.Save(tmpstats1PSpecialQuestion + amountSpecialQuestion, "stats1PSpecialQuestion");
		} else {
			ES2.Save(amountSpecialQuestion, "stats1PSpecialQuestion");
		}
		
		if (ES2.Exists("stats1PSpecialBombmode")) {
			int tmpstats1PSpecialBombmode = ES2.Load<int>("stats1PSpecialBombmode");
			ES2.Save(tmpstats1PSpecialBombmode + amountSpecialBombMode, "stats1PSpecialBombmode");
		} else {
			ES2.Save(amountSpecialBombMode, "stats1PSpecialBombmode");
		}
		
		if (ES2.Exists("stats1PSpecialStarmode")) {
			int tmpstats1PSpecialStarmode = ES2.Load<int>("stats1PSpecialStarmode");
			ES2.Save(tmpstats1PSpecialStarmode + amountSpecialStarMode, "stats1PSpecialStarmode");
		} else {
			ES2.Save(amountSpecialStarMode, "stats1PSpecialStarmode");
		}	
		
		if (ES2.Exists("stats1PSpecialLinemode")) {
			int tmpstats1PSpecialLinemode = ES2.Load<int>("stats1PSpecialLinemode");
			ES2.Save(tmpstats1PSpecialLinemode + amountSpecialLineMode, "stats1PSpecialLinemode");
		} else {
			ES2.Save(amountSpecialLineMode, "stats1PSpecialLinemode");
		}
		
		if (ES2.Exists("stats1PSpecialGems")) {
			int tmpstats1PSpecialGems = ES2.Load<int>("stats1PSpecialGems");
			ES2.Save(tmpstats1PSpecialGems + amountSpecialGems, "stats1PSpecialGems");
		} else {
			ES2.Save(amountSpecialGems, "stats1PSpecialGems");
		}
		
		// When key "dblr" holds 1, the gems collected in play are doubled before the mission
		// reward gems are added; e.g. 40 collected and 10 reward pay 90.
		if (ES2.Exists("dblr")) {
			int tmpDBLR = ES2.Load<int>("dblr");
			if (tmpDBLR == 1) {
				_scriptShopItemManager.addGems((amountBonusGems * 2) + _scriptMissionManager.missionSetRewardGems, false);
			} else {
				_scriptShopItemManager.addGems(amountBonusGems + _scriptMissionManager.missionSetRewardGems, false);
			}
		} else {
			_scriptShopItemManager.addGems(amountBonusGems + _scriptMissionManager.missionSetRewardGems, false);
		}
	}
	
	/// <summary>
	/// Adds points and reports beating the rival whenever the new total is above a non-zero
	/// rivalScore.
	/// </summary>
	void increaseScore(float addScore) {
		score += addScore;
		
		if (rivalScore > 0) {
			if (score > rivalScore) {
				_scriptAnimationsSinglePlayer.rivalBeaten();
			}
		}
	}
	
	/// <summary>
	/// Checks only the active mission set, and within a set the branches form an else-if chain, so
	/// one call completes or advances at most one mission. Trigger codes used by this file: 1 round
	/// start, 2 round end, 3 question used, 4 same-colour used, 5 match made (tileType is the
	/// dragged type), 6 bonus shape (specialShape 1 L, 2 T, 3 X), 7 bomb tile made, 8 tutorial play
	/// resumed, 10 gem special used, 11 finale, 12 extra time bought, 13 star tile made, 14 line
	/// tile made.
	/// </summary>
	public void checkMissions(int trigger, int tileType, int specialShape) {
		if (_scriptMissionManager.getActiveMissionSet() == 1) {
			// Set 1 mission 1 completes on any call once this is the first game after tutorial 1.
			if (_scriptMissionManager.canMissionBeCompleted(1) && firstGameAfterTutorial1) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && trigger == 5 && amountMatches >= _scriptMissionManager.mission2Target) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 2 && stats1PM2GamesCount >= _scriptMissionManager.mission3Target) {
				_scriptMissionManager.completeMission(3, false, false);
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 2) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 8 && _scriptTutorial.tutorial2Complete == 1) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (
				( _scriptMissionManager.canMissionBeCompleted(2) && gameState == 1) && 
				(
					(trigger == 3 && amountSpecialQuestion >= 1) ||
					(trigger == 4 && amountSpecialSameColored >= 1) ||
					(trigger == 10 && amountSpecialGems >= 1)
				)
			) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 5 && amountMatches >= _scriptMissionManager.mission3Target) {
				_scriptMissionManager.completeMission(3, false, false);
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 3) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 1 && (_scriptBoostItemHandler.selectedBoost1 != -1 || _scriptBoostItemHandler.selectedBoost2 != -1 || _scriptBoostItemHandler.selectedBoost3 != -1)) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && score >= _scriptMissionManager.mission2Target) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 2) {
				// Count-per-round missions add 1 at round end and complete when that would reach
				// the target; e.g. target 3 with 2 done completes on this round.
				if ((_scriptMissionManager.mission3TargetAmountDone + 1) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(3, 1);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 4) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 9) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && amountBonusLShapes >= _scriptMissionManager.mission2Target) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3)) {
				// Score-total missions complete on any call once saved progress plus the current
				// score reaches the target, but the score is only banked at round end; e.g. 4000
				// done, score 6000, target 10000 completes mid-round.
				if ((_scriptMissionManager.mission3TargetAmountDone + score) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else if (trigger == 2) {
					_scriptMissionManager.increaseMissionProgress(3, score);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 5) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 7) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && playtime <= 5 && (trigger == 3 || trigger == 4 || trigger == 10)) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 2) {
				if ((_scriptMissionManager.mission3TargetAmountDone + 1) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(3, 1);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 6) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 5 && tileType == 2) {
				if ((_scriptMissionManager.mission1TargetAmountDone + 1) >= _scriptMissionManager.mission1Target) {
					_scriptMissionManager.completeMission(1, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(1, 1);
				}
			} else if (_scriptMissionManager.canMissionBeCompleted( 2) && amountBonusTShapes >= 1) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && score >= _scriptMissionManager.mission3Target) {
				_scriptMissionManager.completeMission(3, false, false);
			} 
		} else if (_scriptMissionManager.getActiveMissionSet() == 7) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 5 && amountMatches >= _scriptMissionManager.mission1Target) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && trigger == 11 && currentBonusTiles >= 2) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3)) {
				if ((_scriptMissionManager.mission3TargetAmountDone + score) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager. completeMission(3, false, false);
				} else if (trigger == 2) {
					_scriptMissionManager.increaseMissionProgress(3, score);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 8) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 12 && amountExtraTimeBought >= 1) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && trigger == 13) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 2) {
				if ((_scriptMissionManager.mission3TargetAmountDone + 1) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(3, 1);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 9) {
			// Set 9 mission 1: a round ending without any question, same-colour or gem special
			// used.
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 2 && (amountSpecialGems + amountSpecialQuestion + amountSpecialSameColored) == 0) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && trigger == 5 && tileType == 5) {
				if ((_scriptMissionManager.mission2TargetAmountDone + 1) >= _scriptMissionManager.mission2Target) {
					_scriptMissionManager.completeMission(2, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(2, 1);
				}
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && score >= _scriptMissionManager.mission3Target) {
				_scriptMissionManager.completeMission(3, false, false);
			}
		}  else if (_scriptMissionManager.getActiveMissionSet() == 10) {
			// Set 10 mission 1 needs all three boost slots filled when the round ends.
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 2 && _scriptBoostItemHandler.selectedBoost1 != -1 && _scriptBoostItemHandler.selectedBoost2 != -1 && _scriptBoostItemHandler.selectedBoost3 != -1) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && amountBonusXShapes >= 1) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3)) {
				if ((_scriptMissionManager.mission3TargetAmountDone + score) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else if (trigger == 2) {
					_scriptMissionManager.increaseMissionProgress(3, score);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 11) {
			// Set 11 mission 1 counts question tiles during normal play or extra moves, completing
			// at five.
			if (_scriptMissionManager.canMissionBeCompleted(1) && (gameState == 1 || gameState == 6) && trigger == 3 && amountSpecialQuestion >= 5) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && score >= _scriptMissionManager.mission2Target && (amountSpecialQuestion == 0 && amountSpecialSameColored == 0)) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 2) {
				if ((_scriptMissionManager.mission3TargetAmountDone + 1) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(3, 1);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 12) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 5 && tileType == 7) {
				if ((_scriptMissionManager.mission1TargetAmountDone + 1) >= _scriptMissionManager.mission1Target) {
					_scriptMissionManager.completeMission(1, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(1, 1);
				}
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && trigger == 14) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && score >= _scriptMissionManager.mission3Target) {
				_scriptMissionManager. completeMission(3, false, false);
			} 
		} else if (_scriptMissionManager.getActiveMissionSet() == 13) {
			if (_scriptMissionManager.canMissionBeCompleted(1) && trigger == 11 && currentBonusTiles >= _scriptMissionManager.mission1Target) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && amountSpecialStarMode >= _scriptMissionManager.mission2Target) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3)) {
				if ((_scriptMissionManager.mission3TargetAmountDone + score) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager. completeMission(3, false, false);
				} else if (trigger == 2) {
					_scriptMissionManager.increaseMissionProgress(3, score);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 14) {
			// Set 14 mission 1: an L shape during play with five or fewer seconds left.
			if (_scriptMissionManager.canMissionBeCompleted(1) && gameState == 1 && playtime <= 5 && trigger == 6 && specialShape == 1) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && gameState == 1 && trigger == 3 && amountSpecialQuestion >= _scriptMissionManager.mission2Target) {
				_scriptMissionManager.completeMission(2, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && trigger == 2) {
				if ((_scriptMissionManager.mission3TargetAmountDone + 1) >= _scriptMissionManager.mission3Target) {
					_scriptMissionManager.completeMission(3, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(3, 1);
				}
			}
		} else if (_scriptMissionManager.getActiveMissionSet() == 15) {
			// Set 15 mission 1: a T shape made while double points is active.
			if (_scriptMissionManager.canMissionBeCompleted(1) && gameState == 1 && trigger == 6 && specialShape == 2 && specialDoublePointsActive) {
				_scriptMissionManager.completeMission(1, false, false);
			} else if (_scriptMissionManager.canMissionBeCompleted(2) && trigger == 5 && tileType == 6) {
				if ((_scriptMissionManager.mission2TargetAmountDone + 1) >= _scriptMissionManager.mission2Target) {
					_scriptMissionManager.completeMission(2, false, false);
				} else {
					_scriptMissionManager.increaseMissionProgress(2, 1);
				}
			} else if (_scriptMissionManager.canMissionBeCompleted(3) && score >= _scriptMissionManager.mission3Target) {
				_scriptMissionManager.completeMission(3, false, false);
			}
			
		}
	}

	/// <summary>
	/// Freezes play: all audio paused, recording paused, timeScale 0 so WaitForSeconds,
	/// InvokeRepeating and scaled-time tweens stop, and the current state saved before switching to
	/// 2.
	/// </summary>
	public void pauseClicked() {
		AudioController.PauseAll(0.0f);

		Screen.sleepTimeout = screenSleepTimeOut;
		if (generalRecord == 1) {
			if (Everyplay.SharedInstance.IsRecording()) {
				Everyplay.SharedInstance.PauseRecording();
			}
		}
		StopTileSuggestion();
		btnPause.GetComponent<UIButton> ().isEnabled = false;
		Time.timeScale = 0.0f;
		gamemodeBeforePause = gameState;
		gameState = 2;
		_scriptAnimationsSinglePlayer.pauseGame();
		
		Plugin.sendFlurry("Game_Pause", null);
	}
	
	/// <summary>
	/// Resumes audio and hands over to the pause screen's closing animation; unPause restores time
	/// and state.
	/// </summary>
	public void pauseResumeClicked() {
        AudioController.UnpauseAll(0.0f);
		_scriptAnimationsSinglePlayer.unPauseGame();
	}
	
	/// <summary>
	/// Restores timeScale, the saved gameState, the pause button, recording and the no-sleep
	/// setting.
	/// </summary>
	public void unPause() {
		Screen.sleepTimeout = -1;
		Time.timeScale = 1.0f;
		gameState = gamemodeBeforePause;
		btnPause.GetComponent<UIButton> ().isEnabled = true;
		if (generalRecord == 1) {
			if (Everyplay.SharedInstance.IsPaused()) {
				Everyplay.SharedInstance.ResumeRecording();
			}
		}

		Plugin.sendFlurry("Game_Resume", null);
	}
	
	/// <summary>
	/// Starts a round from the menu unless one is already starting (state 4), menus are animating
	/// or a level-up is pending. From BOOSTS_UNLOCKED_LEVEL on, the first play completes tutorial 3
	/// and resets the ad counter, play during tutorial 4 is free, and afterwards the selected
	/// boosts cost boostPrice gems.
	/// </summary>
	public void playClicked() {
		if (gameState != 4 && _scriptAnimationsSinglePlayer.animatingMenus == false && _scriptLevelManager.playerLeveledUp == false) {
			_scriptAnimationsSinglePlayer.animatingMenus = true;
			_scriptAnimationsSinglePlayer.stopCalculations();

			bool playCanStart = true;
			
			if (_scriptLevelManager.generalLevel >= GlobalVars.BOOSTS_UNLOCKED_LEVEL) {
				if (_scriptTutorial.tutorial3Complete == 0) {
					ES2.Save(GlobalVars.GAMES_BETWEEN_ADS, "ga");
					_scriptAnimationsSinglePlayer.resetBoostsAfterGameEnds = true;
					_scriptTutorial.completeTutorial3();
					
					playCanStart = true;
				} else if (_scriptTutorial.tutorial4Complete == 0) {
					_scriptTutorial.StopHandAnimation();
					
					playCanStart = true;
				} else {
					if (_scriptBoostItemHandler.boostPrice <= _scriptShopItemManager.generalGems) { //GemCost boosts = Less gems than the user has
						_scriptShopItemManager.removeGems(_scriptBoostItemHandler.boostPrice, false);
						playCanStart = true;
					} else {
						playCanStart = false;
						//BOOSTS ENOUGH GEMS? SHOP
						_scriptShopItemManager.buyingBoosts = true;
						_scriptAnimationsSinglePlayer.animatingMenus = true;
						// Too few gems opens the no-gems popup for the shortfall, e.g. price 30
						// with 12 gems asks for 18, and the round does not start.
						_scriptShopItemManager.openPopupNoGems(_scriptBoostItemHandler.boostPrice - _scriptShopItemManager.generalGems);
					}
				}
			}
			
			if(playCanStart) {
				// Forces a garbage collection before play begins.
				System.GC.Collect();
				Dictionary<string, string> flurryParams = new Dictionary<string, string>();
				flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
				flurryParams.Add("Amulet 1", _scriptBoostItemHandler.selectedBoost1.ToString());
				flurryParams.Add("Amulet 2", _scriptBoostItemHandler.selectedBoost2.ToString());
				flurryParams.Add("Amulet 3", _scriptBoostItemHandler.selectedBoost3.ToString());
				Plugin.sendFlurry("Play_Game", flurryParams);
				
				// State 4 makes createTile build special tiles with their FX off until gameStart
				// switches them on.
				gameState = 4;
				resetVariables();
				
				btnPause.GetComponent<UIButton> ().isEnabled = false;

				NGUITools.SetActive(barGameTime, true);
				NGUITools.SetActive(barGameTimeForeground, true);
				NGUITools.SetActive(labelGameTimeGO, true);
				
				_scriptAnimationsSinglePlayer.stopCalculations();
				
				_scriptAnimationsSinglePlayer.initTopbar();
				_scriptAnimationsSinglePlayer.StartGamePlay();
				
				// Counts rounds played while tutorial 4 is still pending.
				if (_scriptTutorial.tutorial3Complete == 1 && _scriptTutorial.tutorial4Complete == 0 && _scriptTutorial.tutorialActive != 100) {
					_scriptTutorial.increaseGamesBeforeTutorial4();
				}
			}
		}
	}
	
	/// <summary>
	/// Prepares the round right after tutorial 1; the flag makes refills plain-coloured and keeps
	/// the top bar fixed for this round.
	/// </summary>
	public void firstGameAfterTutorial() {
		firstGameAfterTutorial1 = true;
		gameState = 4;
		resetVariables();
		
		ingameMarbles.transform.localPosition = new Vector3(-160.0f, 320.0f, 18.0f);
		
		NGUITools.SetActive(barGameTime, true);
		NGUITools.SetActive(barGameTimeForeground, true);
		NGUITools.SetActive(labelGameTimeGO, true);
		
		_scriptAnimationsSinglePlayer.StartGamePlayAfterTutorial();
	}

	/// <summary>
	/// Starts timed play after the tutorial 2 explanation. The special counters left by the
	/// tutorial board are cleared first, then the clock, bar tween and pause button start as in
	/// enableGamePlay, and mission trigger 8 fires.
	/// </summary>
	public void continueGameAfterTutorial2() {
		amountSpecialQuestion = 0;
		amountSpecialSameColored = 0;
		amountSpecialGems = 0;
		currentSpecialTiles = 0;
		currentBonusTiles = 0;
		
        AudioController.Play("countdown2");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = Localization.Localize("Play!");
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
		AudioController.PlayMusic("singleplayer");

        gameState = 1;
        InvokeRepeating("Countdown", 1, 1);
        AudioController.Play("tile-drop");
        btnPause.GetComponent<UIButton>().isEnabled = true;
		
		if (currentBonusTiles > 0 || currentSpecialTiles > 0) {
			AudioController.Play("sparkling");
			AudioController.Play("special-appear");
		}

        // With bonus time above the round length the bar stays full until Countdown reaches
        // originalPlaytime.
        if (playtime <= originalPlaytime)
        {
			tweenTimeBar = LeanTween.value(this.gameObject, "animTimeBar", 1.0f, 0.0f, (float)playtime, new object[]{"useEstimatedTime", false});
        }
		checkMissions(8, -1, 0);
	}

	/// <summary>
	/// Starts timed play after the tutorial 4 explanation, like continueGameAfterTutorial2 but
	/// keeping the counters.
	/// </summary>
	public void continueGameAfterTutorial4() {
		AudioController.Play("countdown2");
		labelCountdown.transform.Find ("Label").GetComponent<UILabel> ().text = Localization.Localize("Play!");
		ActiveAnimation.Play (labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
		AudioController.PlayMusic("singleplayer");

        gameState = 1;
        InvokeRepeating("Countdown", 1, 1);
        AudioController.Play("tile-drop");
        btnPause.GetComponent<UIButton>().isEnabled = true;
		
		if (currentBonusTiles > 0 || currentSpecialTiles > 0) {
			AudioController.Play("sparkling");
			AudioController.Play("special-appear");
		}

        if (playtime <= originalPlaytime)
        {
			tweenTimeBar = LeanTween.value(this.gameObject, "animTimeBar", 1.0f, 0.0f, (float)playtime, new object[]{"useEstimatedTime", false});
        }
		
		checkMissions(8, -1, 0);
	}	
	
	/// <summary>
	/// Fade-complete callbacks: each one forwards to the shop manager's fadeOutComplete, some after
	/// unlocking menus or opening a view.
	/// </summary>
	public void fadeOutComplete() {
		_scriptShopItemManager.fadeOutComplete();
	}
	
	public void fadeOutShopBlack2Complete() {
		_scriptAnimationsSinglePlayer.animatingMenus = false;
		_scriptShopItemManager.fadeOutComplete();
	}
	
	public void fadeOutShopBlack3Complete() {
		_scriptAnimationsSinglePlayer.openGemsShop();
		_scriptShopItemManager.fadeOutComplete();
	}
	
	public void fadeOutShopBlack4Complete() {
		_scriptAnimationsSinglePlayer.animatingMenus = false;
		_scriptAnimationsSinglePlayer.addGemsClicked();
		_scriptShopItemManager.fadeOutComplete();
	}
	
	public void fadeOutShopBlack5Complete() {
		_scriptAnimationsSinglePlayer.animatingMenus = false;
		_scriptAnimationsSinglePlayer.closeMissionsOpenShop();
		_scriptShopItemManager.fadeOutComplete();
	}

	public void fadeOutShopBlack6Complete() {
		_scriptAnimationsSinglePlayer.animatingMenus = false;
		_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = true;
		_scriptAnimationsSinglePlayer.addGemsClicked();
		_scriptShopItemManager.fadeOutComplete();
	}
	
	
	/// <summary>
	/// Lowers the special-tile count and stops the sparkling loop once no bonus or special tile
	/// remains.
	/// </summary>
	private void removeSpecialTile() {
		currentSpecialTiles--;
		if (currentSpecialTiles <= 0 && currentBonusTiles <= 0 && AudioController.IsPlaying("sparkling")) {
			AudioController.Stop("sparkling");
		}
	}
	
	/// <summary>
	/// Same for bonus tiles.
	/// </summary>
	private void removeBonusTile() {
		currentBonusTiles--;
		if (currentSpecialTiles <= 0 && currentBonusTiles <= 0 && AudioController.IsPlaying("sparkling")) {
			AudioController.Stop("sparkling");
		}
	}
	
	/// <summary>
	/// Bomb, star and line modes are exclusive: starting one ends any other running one. Double
	/// points is separate and not touched.
	/// </summary>
	private void stopActiveSpecialMode() {
		if (specialBombModeActive) {
			deactivateSpecialMode(1);
			specialBombModeActive = false;
			specialBombModeTimeLeft = 0;
		}
		if (specialStarModeActive) {
			deactivateSpecialMode(2);
			specialStarModeActive = false;
			specialStarModeTimeLeft = 0;
		}
		if (specialLineModeActive) {
			deactivateSpecialMode(3);
			specialLineModeActive = false;
			specialLineModeTimeLeft = 0;
		}
	}

	/// <summary>
	/// Tapping a bomb tile starts bomb mode: every third tile created by a move becomes 41 and
	/// clears a 3x3 area in thirdTileMoved until the mode expires.
	/// </summary>
	private void specialBombMode(GameObject specialTile) {
		// Tutorial step 9 expects this tap and moves on.
		if (gameState == 5 && _scriptTutorial.tutorialActive == 9) {
			_scriptTutorial.tutorialMadeMatches = 0;
			_scriptTutorial.tutorialScreenTapped();
		}
		
		stopActiveSpecialMode();
		AudioController.Play("special");
		amountSpecialBombMode++;
		
		Tile tmpTileScript = specialTile.GetComponent<Tile>();
		// Marks and removes only the tapped tile; deleteAndCreateBlocks at the end fills the gap.
		deleteTiles[tmpTileScript.posX,tmpTileScript.posY] = 1;
		tmpTileScript.deleteTile();

		if (AudioController.IsPlaying("singleplayer")) {
			AudioController.SetCategoryVolume("Music", soundVolumeMusic_Half);
		}
		AudioController.Play("special-active");

		// Countdown lowers the time left once a second and ends the mode at zero.
		specialBombModeActive = true;
		specialBombModeTimeLeft = specialBombModeDuration;
		
		StartCoroutine( showNotification(Localization.Localize("Bomb mode!")) );
		activateSpecialMode(1);
		deleteAndCreateBlocks();
	}
	
	/// <summary>
	/// Star mode: every third tile becomes 51, clearing its neighbours along the move axis and both
	/// diagonals.
	/// </summary>
	private void specialStarMode(GameObject specialTile) {
		stopActiveSpecialMode();
		AudioController.Play("special");
		amountSpecialStarMode++;
		
		Tile tmpTileScript = specialTile.GetComponent<Tile>();
		deleteTiles[tmpTileScript.posX,tmpTileScript.posY] = 1;
		tmpTileScript.deleteTile();
		
		if (AudioController.IsPlaying("singleplayer")) {
			AudioController.SetCategoryVolume("Music", soundVolumeMusic_Half);
		}
		AudioController.Play("special-active");
		
		specialStarModeActive = true;
		specialStarModeTimeLeft = specialStarModeDuration;
		
		StartCoroutine( showNotification(Localization.Localize("Star mode!")) );
		activateSpecialMode(2);
		deleteAndCreateBlocks();
	}
	
	/// <summary>
	/// Line mode: every third tile becomes 61, clearing three full lines.
	/// </summary>
	private void specialLineMode(GameObject specialTile) {
		stopActiveSpecialMode();
		AudioController.Play("special");
		amountSpecialLineMode++;
		
		Tile tmpTileScript = specialTile.GetComponent<Tile>();
		deleteTiles[tmpTileScript.posX,tmpTileScript.posY] = 1;
		tmpTileScript.deleteTile();
		
		if (AudioController.IsPlaying("singleplayer")) {
			AudioController.SetCategoryVolume("Music", soundVolumeMusic_Half);
		}
		AudioController.Play("special-active");
		
		specialLineModeActive = true;
		specialLineModeTimeLeft = specialLineModeDuration;
		
		StartCoroutine( showNotification(Localization.Localize("Line mode!")) );
		activateSpecialMode(3);
		deleteAndCreateBlocks();
	}
	
	/// <summary>
	/// Tapping a question tile removes it and grants one weighted outcome: points, gems, five more
	/// seconds or double points.
	/// </summary>
	private void specialQuestion(GameObject specialTile) {
		
        AudioController.Play("special");
		amountSpecialQuestion++;
		checkMissions(3, -1, 0);

        Tile tmpTileScript = specialTile.GetComponent<Tile>();
        deleteTiles[tmpTileScript.posX, tmpTileScript.posY] = 1;
		tmpTileScript.deleteTile();

		// Weighted draw: 35% points, 5% gems, 30% time, 30% double points.
		int specialResult = RandomNumber(specialProbabilities);
		
		// Tutorial step 21 always gives gems.
		if (gameState == 5 && _scriptTutorial.tutorialActive == 21) {
			specialResult = 1;
		}
		
		// Once the round's gem cap is reached, a gem result turns into points.
		if (specialResult == 1 && amountBonusGems >= GlobalVars.MAX_INGAME_GEMS) {
			specialResult = 0;
		}

		if (specialResult == 0) { //POINTS
			int pointMultiplier = 1;
			// e.g. a draw of 0.95 passes 0.5 and 0.4 and lands in the last 0.1, giving triple
			// points.
			switch (RandomNumber(pointsProbabilities)) {
			case 0:
				pointMultiplier = 1;
				break;
			case 1:
				pointMultiplier = 2;
				break;
			case 2:
				pointMultiplier = 3;
				break;
			}
			
			float points = GlobalVars.POINTS_QUESTION_MARK * pointMultiplier * scoreMultiplier * specialDoublePointsMultiplier;
			createScoreText(tmpTileScript.posX, tmpTileScript.posY, "+" + points, 0);
			increaseScore(points);

			StartCoroutine( showNotification("+" + points + " " + Localization.Localize("points") + "!") );
			AudioController.Play("special-good");
		} else if (specialResult == 1) { //GEMS
			int gemAmount = 1;
			
			// Tutorial play always gives 50 gems.
			if (gameState != 5) {
				switch (RandomNumber(gemsProbabilities)) {
				case 0:
					gemAmount = 10;
					break;
				case 1:
					gemAmount = 20;
					break;
				case 2:
					gemAmount = 30;
					break;
				case 3:
					gemAmount = 40;
					break;
				case 4:
					gemAmount = 50;
					break;
				}
			} else {
				gemAmount = 50;
			}
			
			// The gem icon flies from the tile to below the bottom-left cell; addCollectedGems
			// adds the gems when the flight ends.
			GameObject gemIcon = CFX_SpawnSystem.GetNextObject (scoreGemIcon, true);
			gemIcon.transform.parent = groupBottomLeftElements.transform;
			gemIcon.transform.localScale = new Vector3(0.6f,0.6f,0.6f);
			gemIcon.transform.localPosition = new Vector3(deviceOffset + gridPositions[tmpTileScript.posX, tmpTileScript.posY].x, gridPositions[tmpTileScript.posX, tmpTileScript.posY].y, gridPositions[tmpTileScript.posX, tmpTileScript.posY].z);
			NGUITools.SetActive(gemIcon, true);
			
			LeanTween.moveLocal(gemIcon, new Vector3(deviceOffset + gridPositions[0, tilesY - 1].x - 10.0f, gridPositions[0, tilesY - 1].y - 60.0f, gridPositions[0, tilesY - 1].z), timeGemFly, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "animGemTextDone", "onCompleteTarget", gameObject, "onCompleteParam", gemIcon});
			
			StartCoroutine(addCollectedGems(gemAmount));
			StartCoroutine( showNotification("+" + gemAmount + " " + Localization.Localize("gems") + "!") );
			AudioController.Play("special-good");
		} else if (specialResult == 2) { //+5 SECONDS
			// +5 seconds: the running bar tween is cancelled, and a spoken countdown that already
			// started is stopped.
			LeanTween.cancel(this.gameObject, tweenTimeBar);
			if (playtime <= 5) {
				StopCoroutine("gameEndCountdown");
			}
			
			playtime += 5;
			
			// e.g. 8 seconds left becomes 13, above 10, so ticking stops and the bar returns to
			// normal; 3 seconds left becomes 8 and the bar stays red.
			if (playtime > 10) {
				if (AudioController.IsPlaying("clockticking")) {
					AudioController.Stop("clockticking");
				}
				barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTime";
				barGameTimeForeground.GetComponent<TweenColor> ().Reset();
				barGameTimeForeground.GetComponent<TweenColor> ().enabled = false;
				barGameTimeForeground.GetComponent<UISlicedSprite> ().color = GlobalVars.COLOR_FULL;
			} else {
				barGameTimeForeground.GetComponent<UISlicedSprite> ().spriteName = "barTimeRed";
			}
			
			// Above the round length the bar just shows full, and Countdown restarts the tween
			// when time falls back to originalPlaytime; otherwise a new tween starts from the new
			// ratio.
			if (playtime > originalPlaytime) {
				barGameTimeSlider.sliderValue = 1.0f;
			} else {
				StartCoroutine("createNewTimeTween");
			}
			
			StartCoroutine( showNotification("+5 " + Localization.Localize("seconds") + "!") );
			AudioController.Play("special-good");
		} else if (specialResult == 3) { //DOUBLE POINTS
			// Double points lasts specialDoublePointsDuration seconds and can run alongside bomb,
			// star or line mode.
			specialDoublePointsActive = true;
			specialDoublePointsMultiplier = 2;
			specialDoublePointsTimeLeft = specialDoublePointsDuration;
            activateSpecialMode(4);
			
			StartCoroutine( showNotification(Localization.Localize("Double points!")) );
			AudioController.Play("special-good");
		}
		
		deleteAndCreateBlocks();
		
		if (gameState == 5 && _scriptTutorial.tutorialActive == 21) {
			StartCoroutine(_scriptTutorial.NextTutorialStep());
		}
	}

	/// <summary>
	/// Tapping a gem tile removes it and gives a weighted 10 to 50 gems, or 25 in tutorial play,
	/// with the same icon flight as a gem question result.
	/// </summary>
	private void specialGems(GameObject specialTile) {
        AudioController.Play("special");
		amountSpecialGems++;
		checkMissions(10, -1, 0);
		
        Tile tmpTileScript = specialTile.GetComponent<Tile>();
        deleteTiles[tmpTileScript.posX, tmpTileScript.posY] = 1;
		tmpTileScript.deleteTile();
		
		int gemAmount = 1;
		
		if (gameState != 5) {
			switch (RandomNumber(gemsProbabilities)) {
			case 0:
				gemAmount = 10;
				break;
			case 1:
				gemAmount = 20;
				break;
			case 2:
				gemAmount = 30;
				break;
			case 3:
				gemAmount = 40;
				break;
			case 4:
				gemAmount = 50;
				break;
			}
		} else {
			gemAmount = 25;
		}
		
		GameObject gemIcon = CFX_SpawnSystem.GetNextObject (scoreGemIcon, true);
		gemIcon.transform.parent = groupBottomLeftElements.transform;
		gemIcon.transform.localScale = new Vector3(0.6f,0.6f,0.6f);
		gemIcon.transform.localPosition = new Vector3(deviceOffset + gridPositions[tmpTileScript.posX, tmpTileScript.posY].x, gridPositions[tmpTileScript.posX, tmpTileScript.posY].y, gridPositions[tmpTileScript.posX, tmpTileScript.posY].z);
		NGUITools.SetActive(gemIcon, true);
		
		LeanTween.moveLocal(gemIcon, new Vector3(deviceOffset + gridPositions[0, tilesY - 1].x - 10.0f, gridPositions[0, tilesY - 1].y - 60.0f, gridPositions[0, tilesY - 1].z), timeGemFly, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "animGemTextDone", "onCompleteTarget", gameObject, "onCompleteParam", gemIcon});
		
		StartCoroutine(addCollectedGems(gemAmount));
		StartCoroutine( showNotification("+" + gemAmount + " " + Localization.Localize("gems") + "!") );
		AudioController.Play("special-good");

        deleteAndCreateBlocks();
		
		if (gameState == 5 && _scriptTutorial.tutorialActive == 21) {
			StartCoroutine(_scriptTutorial.NextTutorialStep());
		}
	}
	
	/// <summary>
	/// Tapping a same-colour tile removes it and every tile of one colour, scoring each cleared
	/// tile.
	/// </summary>
	private void specialSameColored(GameObject specialTile, int frame) {
		
		AudioController.Play("special");
		amountSpecialSameColored++;
		checkMissions(4, -1, 0);

        Tile tmpTileScript = specialTile.GetComponent<Tile>();
        deleteTiles[tmpTileScript.posX, tmpTileScript.posY] = 1;
		tmpTileScript.deleteTile();

		//SELECT COLOR AND REMOVE ALL TILES FROM TILEVALUE
		int tileValue = -1;
		
		if (gameState != 5) {
			// Animator frames count from 0 and tile values from 1, so frame 2 selects value 3;
			// tutorial play always takes value 7.
			tileValue = frame + 1;
		} else {
			tileValue = 7;
		}
		
		int tileCounter = 0;
		
		for (int i=0; i < tilesY; i++) {
			for (int j=0; j < tilesX; j++) {
				if (tileValues[j,i] == tileValue) {
					deleteTiles[j,i] = 1;
					tiles[j,i].GetComponent<Tile>().deleteTile();
					tileCounter++;
					// Each cleared tile shows its own per-tile points.
					createScoreText(j, i, "+" + GlobalVars.POINTS_ONE_TILE * scoreMultiplier * specialDoublePointsMultiplier, tileValue);
				}
			}
		}
		
		if (gameState != 5) {
			// Score is the count times the per-tile points, e.g. 9 tiles with multiplier 2 give 18
			// * POINTS_ONE_TILE.
			increaseScore(tileCounter * GlobalVars.POINTS_ONE_TILE * scoreMultiplier * specialDoublePointsMultiplier);

            deleteAndCreateBlocks();
		}  else {
			_scriptTutorial.showTutorialMessage(62);
			increaseScore(tileCounter * GlobalVars.POINTS_ONE_TILE * scoreMultiplier * specialDoublePointsMultiplier);
			deleteAndCreateBlocks();
			StartCoroutine(_scriptTutorial.NextTutorialStep());
		}
	}

	/// <summary>
	/// Takes the fill ratio before waiting, then after 0.1 s drains the bar from that ratio to 0
	/// over the remaining seconds; 12 of 60 seconds gives 0.2 drained over 12 s.
	/// </summary>
	IEnumerator createNewTimeTween() {
		float barValue = ((float)playtime / (float)originalPlaytime);
		yield return new WaitForSeconds(0.1f);
        barGameTimeSlider.sliderValue = barValue;
		tweenTimeBar = LeanTween.value(this.gameObject, "animTimeBar", barValue, 0.0f, (float)playtime, new object[]{"useEstimatedTime", false});
	}

	/// <summary>
	/// New empty arrays; the previous tiles must already have been returned to the pool.
	/// </summary>
	void resetTileArrays() {
		tiles = new GameObject[tilesX, tilesY];
		tileValues = new int[tilesX, tilesY];
		deleteTiles = new int[tilesX, tilesY];
		fxTiles = new bool[tilesX, tilesY];
		gridPositions = new Vector3[tilesX, tilesY];
	}

	/// <summary>
	/// Builds a random board for a normal round, with no three-in-a-row at the start.
	/// </summary>
	void initTiles() {
		resetTileArrays();
		
		// Boost 2 puts type 20 tiles in both top corners and boost 4 type 30 tiles in both bottom
		// corners; each pair is counted as two bonus tiles.
		int boostFirstQuestionmark = _scriptBoostItemHandler.isBoostActive(2);
		int boostSecondQuestionmark = _scriptBoostItemHandler.isBoostActive(4);

		if (boostFirstQuestionmark > 0) {
			currentBonusTiles += 2;
		}

		if (boostSecondQuestionmark > 0) {
			currentBonusTiles += 2;
		}
		
		for (int i=0; i < tilesY; i++) {
			for (int j=0; j < tilesX; j++) {
				int tileType = GetRandomTile();

				if (boostFirstQuestionmark > 0) {
					if (i == 0 && j == 0) {
						tileType = 20;
					} else if (i == 0 && j == (tilesX - 1)) {
						tileType = 20;
						// The boost is used up when its second corner tile is placed.
						_scriptBoostItemHandler.useBoost(boostFirstQuestionmark);
					}
				}

				if (boostSecondQuestionmark > 0) {
					if (i == (tilesY - 1) && j == 0) {
						tileType = 30;
					} else if (i == (tilesY - 1) && j == (tilesX - 1)) {
						tileType = 30;
						_scriptBoostItemHandler.useBoost(boostSecondQuestionmark);
					}
				}

				// Only plain colours are checked: a colour equal to the two cells to its left or
				// the two above it is redrawn until it differs, e.g. two 4s to the left force a
				// new draw when 4 comes up.
				if (i >= 2 || j >= 2) {
					if (tileType < 20) {
						bool stop = false;
						while (!stop) {
							if ((j >= 2 && tileValues[j-2,i] == tileType && tileValues[j-1,i] == tileType) || (i >= 2 && tileValues[j,i-2] == tileType && tileValues[j,i-1] == tileType)) {
								tileType = GetRandomTile();
								stop = false;
							} else {
								stop = true;
							}
						}
					}
				}

				Vector3 entity = new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z);	

				createTile(j, i, entity, tileType, false, entity, lastFallDirection);
				gridPositions[j,i] = entity;
				deleteTiles[j,i] = 0;
				fxTiles[j,i] = false;
			}
		}
		// Captured from a fresh tile so deleteVisibleTiles can restore colliders later.
		originalColliderSize = tiles[0, 0].GetComponent<BoxCollider>().size;
	}

	/// <summary>
	/// Builds fixed tutorial boards indexed [x, y]. Mode 1 is the first tutorial board, shown at
	/// once; 2 clears the board and pauses (state 2); 3 and 4 fill the arrays emptied by mode 2 and
	/// switch to tutorial play (state 5); 5 is the board for the tutorial at round start, which
	/// includes a type 30 tile and is dropped in by gameStart.
	/// </summary>
	public void initTilesTutorial(int tutorialMode) {
		if (tutorialMode == 1) {
			resetTileArrays();
			
			tileValues[0, 0] = 1; tileValues[0, 1] = 6; tileValues[0, 2] = 3; tileValues[0, 3] = 4; tileValues[0, 4] = 7; tileValues[0, 5] = 2; tileValues[0, 6] = 1; tileValues[0, 7] = 4;
			tileValues[1, 0] = 2; tileValues[1, 1] = 6; tileValues[1, 2] = 7; tileValues[1, 3] = 3; tileValues[1, 4] = 5; tileValues[1, 5] = 2; tileValues[1, 6] = 1; tileValues[1, 7] = 5;
			tileValues[2, 0] = 6; tileValues[2, 1] = 4; tileValues[2, 2] = 2; tileValues[2, 3] = 7; tileValues[2, 4] = 6; tileValues[2, 5] = 3; tileValues[2, 6] = 4; tileValues[2, 7] = 2;
			tileValues[3, 0] = 5; tileValues[3, 1] = 1; tileValues[3, 2] = 3; tileValues[3, 3] = 2; tileValues[3, 4] = 6; tileValues[3, 5] = 7; tileValues[3, 6] = 4; tileValues[3, 7] = 3;
			tileValues[4, 0] = 4; tileValues[4, 1] = 2; tileValues[4, 2] = 5; tileValues[4, 3] = 2; tileValues[4, 4] = 1; tileValues[4, 5] = 7; tileValues[4, 6] = 3; tileValues[4, 7] = 1;
			tileValues[5, 0] = 1; tileValues[5, 1] = 2; tileValues[5, 2] = 6; tileValues[5, 3] = 5; tileValues[5, 4] = 7; tileValues[5, 5] = 2; tileValues[5, 6] = 1; tileValues[5, 7] = 5;
			tileValues[6, 0] = 3; tileValues[6, 1] = 1; tileValues[6, 2] = 1; tileValues[6, 3] = 4; tileValues[6, 4] = 3; tileValues[6, 5] = 6; tileValues[6, 6] = 1; tileValues[6, 7] = 5;
			tileValues[7, 0] = 7; tileValues[7, 1] = 4; tileValues[7, 2] = 7; tileValues[7, 3] = 3; tileValues[7, 4] = 1; tileValues[7, 5] = 6; tileValues[7, 6] = 4; tileValues[7, 7] = 2;

			for (int i = 0; i < tilesY; i++) {
				for (int j = 0; j < tilesX; j++) {
					Vector3 entity = new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z);	

					createTile(j, i, entity, tileValues[j,i], false, entity, lastFallDirection);
					gridPositions[j,i] = entity;
					deleteTiles[j,i] = 0;
					fxTiles[j,i] = false;
				}
			}
			originalColliderSize = tiles[0, 0].GetComponent<BoxCollider>().size;
			
			// Mode 1 places the board at rest directly, without the drop tween.
			ingameMarbles.transform.localPosition = new Vector3(-160.0f, 0.0f, ingameMarbles.transform.localPosition.z);
			tilesReady = true;			
		} else if (tutorialMode == 2) {
			gameState = 2;
			deleteVisibleTiles();
			resetTileArrays();
		} else if (tutorialMode == 3) {
			tileValues[0, 0] = 1; tileValues[0, 1] = 6; tileValues[0, 2] = 3; tileValues[0, 3] = 4; tileValues[0, 4] = 7; tileValues[0, 5] = 2; tileValues[0, 6] = 1; tileValues[0, 7] = 4;
			tileValues[1, 0] = 6; tileValues[1, 1] = 2; tileValues[1, 2] = 7; tileValues[1, 3] = 3; tileValues[1, 4] = 1; tileValues[1, 5] = 2; tileValues[1, 6] = 1; tileValues[1, 7] = 5;
			tileValues[2, 0] = 2; tileValues[2, 1] = 6; tileValues[2, 2] = 6; tileValues[2, 3] = 7; tileValues[2, 4] = 6; tileValues[2, 5] = 3; tileValues[2, 6] = 4; tileValues[2, 7] = 2;
			tileValues[3, 0] = 6; tileValues[3, 1] = 7; tileValues[3, 2] = 2; tileValues[3, 3] = 2; tileValues[3, 4] = 6; tileValues[3, 5] = 7; tileValues[3, 6] = 4; tileValues[3, 7] = 3;
			tileValues[4, 0] = 4; tileValues[4, 1] = 6; tileValues[4, 2] = 1; tileValues[4, 3] = 2; tileValues[4, 4] = 5; tileValues[4, 5] = 7; tileValues[4, 6] = 3; tileValues[4, 7] = 1;
			tileValues[5, 0] = 1; tileValues[5, 1] = 4; tileValues[5, 2] = 6; tileValues[5, 3] = 5; tileValues[5, 4] = 5; tileValues[5, 5] = 2; tileValues[5, 6] = 1; tileValues[5, 7] = 5;
			tileValues[6, 0] = 3; tileValues[6, 1] = 1; tileValues[6, 2] = 5; tileValues[6, 3] = 5; tileValues[6, 4] = 2; tileValues[6, 5] = 6; tileValues[6, 6] = 1; tileValues[6, 7] = 5;
			tileValues[7, 0] = 7; tileValues[7, 1] = 4; tileValues[7, 2] = 7; tileValues[7, 3] = 3; tileValues[7, 4] = 1; tileValues[7, 5] = 6; tileValues[7, 6] = 4; tileValues[7, 7] = 2;

			for (int i = 0; i < tilesY; i++) {
				for (int j = 0; j < tilesX; j++) {
					Vector3 entity = new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z);	

					createTile(j, i, entity, tileValues[j,i], false, entity, lastFallDirection);
					gridPositions[j,i] = entity;
					deleteTiles[j,i] = 0;
					fxTiles[j,i] = false;
				}
			}
			originalColliderSize = tiles[0, 0].GetComponent<BoxCollider>().size;
			
			ingameMarbles.transform.localPosition = new Vector3(-160.0f, 0.0f, ingameMarbles.transform.localPosition.z);
			tilesReady = true;
			gameState = 5;
		} else if (tutorialMode == 4) {
			tileValues[0, 0] = 1; tileValues[0, 1] = 6; tileValues[0, 2] = 3; tileValues[0, 3] = 4; tileValues[0, 4] = 7; tileValues[0, 5] = 2; tileValues[0, 6] = 1; tileValues[0, 7] = 4;
			tileValues[1, 0] = 6; tileValues[1, 1] = 2; tileValues[1, 2] = 7; tileValues[1, 3] = 3; tileValues[1, 4] = 1; tileValues[1, 5] = 2; tileValues[1, 6] = 1; tileValues[1, 7] = 5;
			tileValues[2, 0] = 2; tileValues[2, 1] = 6; tileValues[2, 2] = 6; tileValues[2, 3] = 7; tileValues[2, 4] = 6; tileValues[2, 5] = 3; tileValues[2, 6] = 4; tileValues[2, 7] = 2;
			tileValues[3, 0] = 6; tileValues[3, 1] = 7; tileValues[3, 2] = 2; tileValues[3, 3] = 2; tileValues[3, 4] = 6; tileValues[3, 5] = 7; tileValues[3, 6] = 4; tileValues[3, 7] = 3;
			tileValues[4, 0] = 4; tileValues[4, 1] = 6; tileValues[4, 2] = 4; tileValues[4, 3] = 4; tileValues[4, 4] = 5; tileValues[4, 5] = 4; tileValues[4, 6] = 3; tileValues[4, 7] = 1;
			tileValues[5, 0] = 1; tileValues[5, 1] = 4; tileValues[5, 2] = 6; tileValues[5, 3] = 7; tileValues[5, 4] = 4; tileValues[5, 5] = 2; tileValues[5, 6] = 1; tileValues[5, 7] = 5;
			tileValues[6, 0] = 3; tileValues[6, 1] = 1; tileValues[6, 2] = 5; tileValues[6, 3] = 5; tileValues[6, 4] = 3; tileValues[6, 5] = 6; tileValues[6, 6] = 1; tileValues[6, 7] = 5;
			tileValues[7, 0] = 7; tileValues[7, 1] = 4; tileValues[7, 2] = 7; tileValues[7, 3] = 3; tileValues[7, 4] = 3; tileValues[7, 5] = 6; tileValues[7, 6] = 4; tileValues[7, 7] = 2;

			for (int i = 0; i < tilesY; i++) {
				for (int j = 0; j < tilesX; j++) {
					Vector3 entity = new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z);	

					createTile(j, i, entity, tileValues[j,i], false, entity, lastFallDirection);
					gridPositions[j,i] = entity;
					deleteTiles[j,i] = 0;
					fxTiles[j,i] = false;
				}
			}
			originalColliderSize = tiles[0, 0].GetComponent<BoxCollider>().size;
			
			ingameMarbles.transform.localPosition = new Vector3(-160.0f, 0.0f, ingameMarbles.transform.localPosition.z);
			tilesReady = true;
			gameState = 5;		
		} else if (tutorialMode == 5) {
			resetTileArrays();
			
			tileValues[0, 0] = 1; tileValues[0, 1] = 6; tileValues[0, 2] = 3; tileValues[0, 3] = 4; tileValues[0, 4] = 7; tileValues[0, 5] = 2; tileValues[0, 6] = 1; tileValues[0, 7] = 4;
			tileValues[1, 0] = 6; tileValues[1, 1] = 2; tileValues[1, 2] = 7; tileValues[1, 3] = 3; tileValues[1, 4] = 1; tileValues[1, 5] = 2; tileValues[1, 6] = 1; tileValues[1, 7] = 5;
			tileValues[2, 0] = 2; tileValues[2, 1] = 6; tileValues[2, 2] = 5; tileValues[2, 3] = 7; tileValues[2, 4] = 6; tileValues[2, 5] = 3; tileValues[2, 6] = 4; tileValues[2, 7] = 2;
			tileValues[3, 0] = 6; tileValues[3, 1] = 1; tileValues[3, 2] = 30; tileValues[3, 3] = 2; tileValues[3, 4] = 6; tileValues[3, 5] = 7; tileValues[3, 6] = 4; tileValues[3, 7] = 3;
			tileValues[4, 0] = 4; tileValues[4, 1] = 6; tileValues[4, 2] = 4; tileValues[4, 3] = 4; tileValues[4, 4] = 5; tileValues[4, 5] = 4; tileValues[4, 6] = 3; tileValues[4, 7] = 1;
			tileValues[5, 0] = 1; tileValues[5, 1] = 4; tileValues[5, 2] = 6; tileValues[5, 3] = 7; tileValues[5, 4] = 4; tileValues[5, 5] = 2; tileValues[5, 6] = 1; tileValues[5, 7] = 7;
			tileValues[6, 0] = 3; tileValues[6, 1] = 1; tileValues[6, 2] = 5; tileValues[6, 3] = 5; tileValues[6, 4] = 3; tileValues[6, 5] = 6; tileValues[6, 6] = 1; tileValues[6, 7] = 5;
			tileValues[7, 0] = 7; tileValues[7, 1] = 4; tileValues[7, 2] = 7; tileValues[7, 3] = 3; tileValues[7, 4] = 3; tileValues[7, 5] = 6; tileValues[7, 6] = 4; tileValues[7, 7] = 2;

			for (int i = 0; i < tilesY; i++) {
				for (int j = 0; j < tilesX; j++) {
					Vector3 entity = new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z);	

					createTile(j, i, entity, tileValues[j,i], false, entity, lastFallDirection);
					gridPositions[j,i] = entity;
					deleteTiles[j,i] = 0;
					fxTiles[j,i] = false;
				}
			}
			originalColliderSize = tiles[0, 0].GetComponent<BoxCollider>().size;
		}
	}

	/// <summary>
	/// Called when the board-drop tween of gameStart ends. It lets the board be used, then opens
	/// tutorial 4 (state 2) or the tutorial 2 phase (state 5) when one is pending.
	/// </summary>
	void allTilesAnimated() {
		tilesReady = true;
		
		if (_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0) {
			btnPause.GetComponent<UIButton> ().isEnabled = false;
			gameState = 2;
			_scriptTutorial.showTutorialMessage(98);
		} else if (_scriptTutorial.tutorial1Complete == 1 && _scriptTutorial.tutorial2Complete == 0 && !firstGameAfterTutorial1) {
			btnPause.GetComponent<UIButton> ().isEnabled = false;
			_scriptTutorial.initTutorialPhase(2);
			gameState = 5;
			_scriptTutorial.showTutorialMessage(60);
		}
	}

	/// <summary>
	/// Starts normal play: state 1, first Countdown tick one second later, drop and sparkle sounds.
	/// </summary>
	void enableGamePlay() {
		gameState = 1;
		InvokeRepeating("Countdown", 1, 1);
		AudioController.Play("tile-drop");
		
		if (currentBonusTiles > 0 || currentSpecialTiles > 0) {
			AudioController.Play("sparkling");
			AudioController.Play("special-appear");
		}

        // With bonus time above the round length the bar stays full until Countdown reaches
        // originalPlaytime.
        if (playtime <= originalPlaytime)
        {
			tweenTimeBar = LeanTween.value(this.gameObject, "animTimeBar", 1.0f, 0.0f, (float)playtime, new object[]{"useEstimatedTime", false});
        }
	}

	/// <summary>
	/// Called when the reshuffled board lands; touches and match checks resume through tilesReady.
	/// </summary>
	void reshuffleTilesAnimated() {
		tilesReady = true;
		AudioController.Play("tile-drop");
		
		if (currentBonusTiles > 0 || currentSpecialTiles > 0) {
			AudioController.Play("sparkling");
			AudioController.Play("special-appear");
		}
	}

	/// <summary>
	/// Returns every tile to the pool, first undoing scale and collider changes so pooled tiles
	/// come back clean; bonus and special counters drop through removeTileNEW.
	/// </summary>
	private void deleteVisibleTiles() {
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				if (tiles[j, i] != null) {
					tiles[j, i].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					tiles[j, i].GetComponent<tk2dSprite>().scale = new Vector3(1.0f, 1.0f, 1.0f);
					tiles[j, i].GetComponent<BoxCollider>().size = originalColliderSize;
					removeTileNEW(tiles[j, i], j, i, tileValues[j, i], true);
					tiles[j, i] = null;
					tileValues[j, i] = -1;
					deleteTiles[j, i] = 0;
					fxTiles[j, i] = false;
				}
			}
		}
		
		// Tiles still parented to the board but no longer in the grid are removed too; they are
		// copied into a list first so the removals do not run inside an enumeration of the
		// transform's live child list.
		List<Transform> children = new List<Transform>(ingameMarbles.transform.childCount);
		foreach (Transform child in ingameMarbles.transform) {
			children.Add(child);
		}
		foreach (Transform child in children) {
			child.gameObject.GetComponent<Tile>().removeTile(true);
		}
	}

	/// <summary>
	/// False while a drag or move animation runs; match checks, new touches and the idle suggestion
	/// timer all wait for it to be true.
	/// </summary>
	public bool idle = true;
	/// <summary>
	/// Releases an unfinished drag: each tile of the pushed segment is placed where the finger left
	/// it and tweened back to its cell with an overshooting ease, then all drag flags are cleared.
	/// </summary>
	public void resetDrag() {
		if (draggedTile != null && dragging) {
			draggedTile = null;
			
			// The segment is placed relative to the finger's current position, so the snap-back
			// starts from where the tiles were drawn.
			Vector3 dragPos = new Vector3(0,0,0);
			dragPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
			
			int positionCounter = 0;
			Tile tmpInchwormScript = null;
			
			if (draggingRight) {
				for (int i = draggedTileScript.posX; i < tilesX; i++) {
					tmpInchwormScript = tiles[i,draggedTileScript.posY].GetComponent<Tile>();
					tmpInchwormScript.animateTile();
					tmpInchwormScript.isResetting = true;
					// Tiles get their cell as fallTarget and the direction they return in; Update
					// does not snap a tile while its isAnimating is set.
					tmpInchwormScript.fallDirection = 2;
					tmpInchwormScript.fallTarget = gridPositions[i, draggedTileScript.posY];
					
					tiles[i, draggedTileScript.posY].transform.localPosition = new Vector3(dragPos.x+positionCounter*tileSizeX, gridPositions[i, draggedTileScript.posY].y, gridPositions[i, draggedTileScript.posY].z);
					positionCounter++;
					LeanTween.moveLocal(tiles[i, draggedTileScript.posY], gridPositions[i, draggedTileScript.posY], timeAnimResetDrag, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[i, draggedTileScript.posY]});
				}
			} else if (draggingLeft) {
				for (int i = draggedTileScript.posX; i >= 0; i--) {
					tmpInchwormScript = tiles[i,draggedTileScript.posY].GetComponent<Tile>();
					tmpInchwormScript.animateTile();
					tmpInchwormScript.isResetting = true;
					tmpInchwormScript.fallDirection = 4;
					tmpInchwormScript.fallTarget = gridPositions[i, draggedTileScript.posY];
					
					tiles[i,draggedTileScript.posY].transform.localPosition = new Vector3(dragPos.x-positionCounter*tileSizeX, gridPositions[i, draggedTileScript.posY].y, gridPositions[i, draggedTileScript.posY].z);
					positionCounter++;
					LeanTween.moveLocal(tiles[i, draggedTileScript.posY], gridPositions[i, draggedTileScript.posY], timeAnimResetDrag, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[i, draggedTileScript.posY]}); 
				}
			} else if (draggingTop) {
				for (int i = draggedTileScript.posY; i >= 0; i--) {
					tmpInchwormScript = tiles[draggedTileScript.posX,i].GetComponent<Tile>();
					tmpInchwormScript.animateTile();
					tmpInchwormScript.isResetting = true;
					tmpInchwormScript.fallDirection = 1;
					tmpInchwormScript.fallTarget = gridPositions[draggedTileScript.posX, i];
					
					tiles[draggedTileScript.posX, i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX, i].x, dragPos.y+positionCounter*tileSizeY, gridPositions[draggedTileScript.posX, i].z);
					positionCounter++;
					LeanTween.moveLocal(tiles[draggedTileScript.posX, i], gridPositions[draggedTileScript.posX, i], timeAnimResetDrag, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[draggedTileScript.posX, i]});
				}
			} else if (draggingDown) {
				for (int i = draggedTileScript.posY; i < tilesY; i++) {
					tmpInchwormScript = tiles[draggedTileScript.posX,i].GetComponent<Tile>();
					tmpInchwormScript.animateTile();
					tmpInchwormScript.isResetting = true;
					tmpInchwormScript.fallDirection = 3;
					tmpInchwormScript.fallTarget = gridPositions[draggedTileScript.posX, i];
					
					tiles[draggedTileScript.posX, i].transform.localPosition = new Vector3(gridPositions[draggedTileScript.posX, i].x, dragPos.y-positionCounter*tileSizeY, gridPositions[draggedTileScript.posX, i].z);
					positionCounter++;
					LeanTween.moveLocal(tiles[draggedTileScript.posX, i], gridPositions[draggedTileScript.posX, i], timeAnimResetDrag, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutBack, "onComplete", "doneAnimating", "onCompleteTarget", tiles[draggedTileScript.posX, i]});
				}
			}
			
			dragging = false;
			idle = true;
			dragLocked = false;
			draggedTileScript = null;
			draggingDown = false;
			draggingLeft = false;
			draggingRight = false;
			draggingTop = false;
		}
	}
	
	/// <summary>
	/// Completes a move once the drag passes dragBorderValue. Example, dragging the 5 at (3,2)
	/// right with a 5 at (2,2): the tile at (7,2) is removed, (4..6,2) move to (5..7,2), the
	/// dragged tile moves to (4,2), and a new 5 appears at (3,2), giving 5s at x 2, 3 and 4.
	/// </summary>
	void fullDrag() {
        StopTileSuggestion();
		bool matchPossible = false;

		idle = false;

		// The tile behind the drag (opposite its direction) must have the dragged tile's type, or
		// the line springs back.
		if (draggingTop) {
			GameObject inchwormDestination = tiles[draggedTileScript.posX, (draggedTileScript.posY + 1)];
			Tile destinationScript = inchwormDestination.GetComponent<Tile>();
			
			if (destinationScript.tileType == draggedTileScript.tileType) {
				matchPossible = true;
			}
		} else if (draggingDown) {
			GameObject inchwormDestination = tiles[draggedTileScript.posX, (draggedTileScript.posY - 1)];
			Tile destinationScript = inchwormDestination.GetComponent<Tile>();
			
			if (destinationScript.tileType == draggedTileScript.tileType) {
				matchPossible = true;
			}
		} else if (draggingRight) {
			GameObject inchwormDestination = tiles[draggedTileScript.posX - 1, draggedTileScript.posY];
			Tile destinationScript = inchwormDestination.GetComponent<Tile>();
			
			if (destinationScript.tileType == draggedTileScript.tileType) {
				matchPossible = true;
			}
		} else if (draggingLeft) {
			GameObject inchwormDestination = tiles[draggedTileScript.posX + 1, draggedTileScript.posY];
			Tile destinationScript = inchwormDestination.GetComponent<Tile>();
			
			if (destinationScript.tileType == draggedTileScript.tileType) {
				matchPossible = true;
			}
		}
		
		//IN TUTORIAL CHECK IF DRAGGED IS POSSIBLE
		if (gameState == 5) {
			if (_scriptTutorial.tutorialActive == 1) {
				if (draggedTileScript.posX != 4 || draggedTileScript.posY != 3) {
					matchPossible = false;
				}
			} else if (_scriptTutorial.tutorialActive == 2) {
				if (draggedTileScript.posX != 6 || draggedTileScript.posY != 2) {
					matchPossible = false;
				}
			} else if (_scriptTutorial.tutorialActive == 3) {
				if (draggedTileScript.posX != 3 || draggedTileScript.posY != 5) {
					matchPossible = false;
				}
			} else if (_scriptTutorial.tutorialActive == 5) {
				if (draggedTileScript.posX != 5 || draggedTileScript.posY != 4) {
					matchPossible = false;
				}
			} else if (_scriptTutorial.tutorialActive == 6) {
				if (draggedTileScript.posX != 3 || draggedTileScript.posY != 1) {
					matchPossible = false;
				}
			} else if (_scriptTutorial.tutorialActive == 8) {
				if (draggedTileScript.posX != 6 || draggedTileScript.posY != 4) {
					matchPossible = false;
				}
			} else if (_scriptTutorial.tutorialActive == 9 || _scriptTutorial.tutorialActive == 20 || _scriptTutorial.tutorialActive == 21) {
				matchPossible = false;
			}
		}

		if (matchPossible) {
			dragging = false;
			dragLocked = false;
			if (draggingRight) {
				// Walks from the far edge back to the dragged tile so each tile moves into a cell
				// already vacated; the edge tile is dropped instantly.
				for (int i = (tilesX - 1); i >= draggedTileScript.posX; i--) {
					if (i == (tilesX - 1)) {
						removeTileNEW(tiles[i, draggedTileScript.posY], i, draggedTileScript.posY, tileValues[i, draggedTileScript.posY], true);
						tiles[i, draggedTileScript.posY] = null;
						tileValues[i, draggedTileScript.posY] = -1;
					} else if (i == draggedTileScript.posX) {
						// The dragged tile's posX changes here, which also ends the loop, because
						// the condition compares against the new value.
						draggedTileScript.posX = draggedTileScript.posX + 1;
						draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
						tiles[i + 1,draggedTileScript.posY] = draggedTile;
						tileValues[i + 1,draggedTileScript.posY] = draggedTileScript.tileType;
						tiles[i,draggedTileScript.posY] = null;
						tileValues[i,draggedTileScript.posY] = -1;
						
						// During bomb, star or line mode the new tile becomes 41, 51 or 61 instead
						// of a copy of the dragged type.
						int newThirdTileValue = draggedTileScript.tileType;
						if (specialBombModeActive) {
							newThirdTileValue = 41;
						} else if (specialStarModeActive) {
							newThirdTileValue = 51;
						} else if (specialLineModeActive) {
							newThirdTileValue = 61;
						}
						
						createThirdTile(newThirdTileValue, i, draggedTileScript.posY, true);
					} else {
						GameObject remainingTile = tiles[i, draggedTileScript.posY];
						Tile tileScript = remainingTile.GetComponent<Tile>();
						tileScript.posX = (tileScript.posX + 1);
						remainingTile.transform.localPosition = gridPositions[tileScript.posX, tileScript.posY];
						tiles[i + 1,draggedTileScript.posY] = remainingTile;
						tileValues[i + 1,draggedTileScript.posY] = tileScript.tileType;
					}
				}
			} else if (draggingLeft) {
				// Dragging left mirrors the right case: column 0 is dropped and everything up to
				// the dragged tile moves one left.
				for (int i = 0; i <= draggedTileScript.posX; i++) {
					if (i == 0) {
						removeTileNEW(tiles[i, draggedTileScript.posY], i, draggedTileScript.posY, tileValues[i, draggedTileScript.posY], true);
						tiles[i, draggedTileScript.posY] = null;
						tileValues[i, draggedTileScript.posY] = -1;
					} else if (i == draggedTileScript.posX) {
						draggedTileScript.posX = draggedTileScript.posX - 1;
						draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
						tiles[i - 1,draggedTileScript.posY] = draggedTile;
						tileValues[i - 1,draggedTileScript.posY] = draggedTileScript.tileType;
						tiles[i,draggedTileScript.posY] = null;
						tileValues[i,draggedTileScript.posY] = -1;
						
						int newThirdTileValue = draggedTileScript.tileType;
						if (specialBombModeActive) {
							newThirdTileValue = 41;
						} else if (specialStarModeActive) {
							newThirdTileValue = 51;
						} else if (specialLineModeActive) {
							newThirdTileValue = 61;
						}
						
						createThirdTile(newThirdTileValue, i, draggedTileScript.posY, true);
					} else {
						GameObject remainingTile = tiles[i, draggedTileScript.posY];
						Tile tileScript = remainingTile.GetComponent<Tile>();
						tileScript.posX = (tileScript.posX - 1);
						remainingTile.transform.localPosition = gridPositions[tileScript.posX, tileScript.posY];
						tiles[i - 1,draggedTileScript.posY] = remainingTile;
						tileValues[i - 1,draggedTileScript.posY] = tileScript.tileType;
					}
				}
			} else if (draggingTop) {
				// Dragging up drops row 0 and moves everything up to the dragged tile one row up.
				for (int i = 0; i <= draggedTileScript.posY; i++) {
					if (i == 0) {
						removeTileNEW(tiles[draggedTileScript.posX, i], draggedTileScript.posX, i, tileValues[draggedTileScript.posX, i], true);
						tiles[draggedTileScript.posX, i] = null;
						tileValues[draggedTileScript.posX, i] = -1;
					} else if (i == draggedTileScript.posY) {
						draggedTileScript.posY = draggedTileScript.posY - 1;
						draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
						tiles[draggedTileScript.posX, i - 1] = draggedTile;
						tileValues[draggedTileScript.posX, i - 1] = draggedTileScript.tileType;
						tiles[draggedTileScript.posX, i] = null;
						tileValues[draggedTileScript.posX, i] = -1;

						int newThirdTileValue = draggedTileScript.tileType;
						if (specialBombModeActive) {
							newThirdTileValue = 41;
						} else if (specialStarModeActive) {
							newThirdTileValue = 51;
						} else if (specialLineModeActive) {
							newThirdTileValue = 61;
						}
						
						createThirdTile(newThirdTileValue, draggedTileScript.posX, i, false);
					} else {
						GameObject remainingTile = tiles[draggedTileScript.posX, i];
						Tile tileScript = remainingTile.GetComponent<Tile>();
						tileScript.posY = (tileScript.posY - 1);
						remainingTile.transform.localPosition = gridPositions[tileScript.posX, tileScript.posY];
						tiles[draggedTileScript.posX, i - 1] = remainingTile;
						tileValues[draggedTileScript.posX, i - 1] = tileScript.tileType;
					}
				}
			} else if (draggingDown) {
				// Dragging down drops the bottom row and moves everything from the dragged tile
				// down one row.
				for (int i = (tilesY - 1); i >= draggedTileScript.posY; i--) {
					if (i == (tilesY - 1)) {
						removeTileNEW(tiles[draggedTileScript.posX, i], draggedTileScript.posX, i, tileValues[draggedTileScript.posX, i], true);
						tiles[draggedTileScript.posX, i] = null;
						tileValues[draggedTileScript.posX, i] = -1;
					} else if (i == draggedTileScript.posY) {
						draggedTileScript.posY = draggedTileScript.posY + 1;
						draggedTile.transform.localPosition = gridPositions[draggedTileScript.posX, draggedTileScript.posY];
						tiles[draggedTileScript.posX, i + 1] = draggedTile;
						tileValues[draggedTileScript.posX, i + 1] = draggedTileScript.tileType;
						tiles[draggedTileScript.posX, i] = null;
						tileValues[draggedTileScript.posX, i] = -1;
						
						int newThirdTileValue = draggedTileScript.tileType;
						if (specialBombModeActive) {
							newThirdTileValue = 41;
						} else if (specialStarModeActive) {
							newThirdTileValue = 51;
						} else if (specialLineModeActive) {
							newThirdTileValue = 61;
						}
						
						createThirdTile(newThirdTileValue, draggedTileScript.posX, i, false);
					} else {
						GameObject remainingTile = tiles[draggedTileScript.posX, i];
						Tile tileScript = remainingTile.GetComponent<Tile>();
						tileScript.posY = (tileScript.posY + 1);
						remainingTile.transform.localPosition = gridPositions[tileScript.posX, tileScript.posY];
						tiles[draggedTileScript.posX, i + 1] = remainingTile;
						tileValues[draggedTileScript.posX, i + 1] = tileScript.tileType;
					}
				}
			}
			
			// Outside the tutorial each completed move counts as a match, fires trigger 5 with the
			// dragged type, and in state 6 uses up an extra move; the last one ends the round
			// through gameEndChecks.
			if (gameState != 5) {
				amountMatches++;
				checkMissions(5, draggedTileScript.tileType, 0);
				
				if (gameState == 6) {
					amuletExtraMovesLeft--;
					if (amuletExtraMovesLeft <= 0) {
						gameState = 3;
						
						if (AudioController.IsPlaying("sparkling")) {
							AudioController.Stop("sparkling");
						}
						
						StartCoroutine("gameEndChecks");
					}
				}
			} else {
				// Tutorial moves stop the hand hint; steps 2 and 3 slow time so the result can be
				// seen.
				_scriptTutorial.StopHandAnimation();
				if (_scriptTutorial.tutorialActive == 1 || _scriptTutorial.tutorialActive == 8) {
					_scriptTutorial.slowdownTutorial1();
				} else if (_scriptTutorial.tutorialActive == 2) {
					Time.timeScale = 0.4f;
				} else if (_scriptTutorial.tutorialActive == 3) {
					Time.timeScale = 0.5f;
				}
			}
		} else {
			// The tile behind did not match, so the line animates back.
			resetDrag();
		}
	}
	
	/// <summary>
	/// Returns the tile through its removeTile, keeps the bonus and special counters in step with
	/// the removed value, and plays the cell's particles only for an animated removal of a cell
	/// flagged in fxTiles.
	/// </summary>
	void removeTileNEW(GameObject tile, int posX, int posY, int tileValue, bool removeInstantly) {
		tile.GetComponent<Tile>().removeTile(removeInstantly);
		
		switch (tileValue) {
		case 20:
			removeBonusTile();
			break;
		case 30:
			removeBonusTile();
			break;
		case 40:
			removeSpecialTile();
			break;
		case 50:
			removeSpecialTile();
			break;
		case 60:
			removeSpecialTile();
			break;
		case 70:
			removeBonusTile();
			break;
		}
		
		if (!removeInstantly) {
			if (fxTiles[posX, posY]) {
				fxTiles[posX, posY] = false;
				showTileParticles(posX, posY);
			}
		}
	}

	/// <summary>
	/// Cell of the third tile while it fades in; -1 when none.
	/// </summary>
	private int thirdTileX = -1;
	private int thirdTileY = -1;

	/// <summary>
	/// LeanTween value callback that fades the new tile in; it does nothing after thirdTileMoved
	/// has reset the cell to -1.
	/// </summary>
	void thirdTileUpdate(float alpha) {
		if (thirdTileX > -1 && thirdTileY > -1) {
			tiles[thirdTileX, thirdTileY].GetComponent<tk2dSprite>().color = new Color(1.0f, 1.0f, 1.0f, alpha);	
		}
	}
	
	/// <summary>
	/// Spawns the move's new tile at its cell, 2 units nearer on z, turned by a random -75..75
	/// degrees and scaled 3x while transparent. It spins back to 0 and shrinks to 1 over
	/// timeAnimScale while fading in over timeAnimAlpha, then thirdTileMoved receives {x, y, 1 if
	/// horizontal else 0, value}.
	/// </summary>
	void createThirdTile(int tileType, int posX, int posY, bool horizontal) {
		idle = false;
		
		if (draggingTop) {
			lastFallDirection = 1;
		} else if (draggingRight) {
			lastFallDirection = 2;
		} else if (draggingDown) {
			lastFallDirection = 3;
		} else if (draggingLeft) {
			lastFallDirection = 4;
		}
		
		Vector3 position = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, gridPositions[posX, posY].z - 2.0f);
		
		int newTileValue = tileType;
		if (specialBombModeActive) {
			newTileValue = 41;
		} else if (specialStarModeActive) {
			newTileValue = 51;
		} else if (specialLineModeActive) {
			newTileValue = 61;
		}
		
		GameObject tile = createTile(posX, posY, position, newTileValue, false, position, 4);
		
		tile.transform.Rotate(new Vector3(0.0f, 0.0f, Random.Range(-75, 76)), Space.Self);
		tile.transform.localScale = new Vector3(3.0f, 3.0f, 3.0f);
		tile.GetComponent<tk2dSprite>().color = GlobalVars.COLOR_TRANSPARENT_FULL;
		
		thirdTileX = posX;
		thirdTileY = posY;
		
		int thirdTileType = horizontal ? 1 : 0;
		
		LeanTween.rotateLocal(tile, new Vector3(0.0f, 0.0f, 0.0f), timeAnimScale, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.linear});
		LeanTween.scale(tile, new Vector3(1.0f, 1.0f, 1.0f), timeAnimScale, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutExpo, "onComplete", "thirdTileMoved", "onCompleteTarget", gameObject, "onCompleteParam", new int[]{posX, posY, thirdTileType, newTileValue}});
		
		LeanTween.value(this.gameObject, "thirdTileUpdate", 0.0f, 1.0f, timeAnimAlpha, new object[]{"useEstimatedTime", false});
	}
	
	/// <summary>
	/// Runs when the third tile has landed: 41 clears a 3x3 area, 51 a star pattern and 61 three
	/// lines, each scored; any other value checks the board for the match the move made and drives
	/// the tutorial steps.
	/// </summary>
	void thirdTileMoved(int[] pos) {
		if (pos[3] == 41) {
			// The area is clamped to the board, so a corner bomb at (0,0) covers x and y 0..1,
			// four tiles, and an inner one covers nine.
			int lowestX = pos[0] > 0 ? pos[0] - 1 : 0;
			int highestX = pos[0] < (tilesX - 1) ? pos[0] + 1 : tilesX -1;
			int lowestY = pos[1] > 0 ? pos[1] - 1 : 0;
			int highestY = pos[1] < (tilesY - 1) ? pos[1] + 1 : tilesY - 1;

			int tileAmount = 0;
			for (int i = lowestY; i <= highestY; i++) {
				for (int j = lowestX; j <= highestX; j++) {
					// The bomb tile itself is in the area, and specials inside it are removed as
					// well.
					deleteTiles[j, i] = tileValues[j, i];
					tiles[j, i].GetComponent<Tile>().deleteTile();
					fxTiles[j, i] = true;
					tileAmount++;
				}
			}
			
			createBombFX(pos[0], pos[1]);
			AudioController.Play("bomb");
			float points = GlobalVars.POINTS_ONE_TILE_SPECIAL_BOMB * tileAmount * scoreMultiplier * specialDoublePointsMultiplier;
			increaseScore(points);
			createScoreText(pos[0], pos[1], "+" + points, 0);
			
			// Tutorial step 10 counts bombs and shows a message after the first and the third.
			if (gameState == 5 && _scriptTutorial.tutorialActive == 10) {
				_scriptTutorial.increaseMatches();
				if (_scriptTutorial.tutorialMadeMatches == 1) {
					_scriptTutorial.showTutorialMessage(18);
				} else if (_scriptTutorial.tutorialMadeMatches >= 3) {
					_scriptTutorial.showTutorialMessage(20);
					_scriptTutorial.tutorialMadeMatches = 0;
				}
			}
			
		} else if (pos[3] == 51) {
			int startX = pos[0];
			int startY = pos[1];
			
			deleteTiles[startX, startY] = tileValues[startX, startY];
			tiles[startX, startY].GetComponent<Tile>().deleteTile();
			fxTiles[startX, startY] = true;

			if (pos[2] == 1) { //HORIZONTAL
				if (startX > 0) {
					deleteTiles[startX - 1, startY] = tileValues[startX - 1, startY];
					tiles[startX - 1, startY].GetComponent<Tile>().deleteTile();
					fxTiles[startX - 1, startY] = true;
				}
				if (startX < (tilesX - 1)) {
					deleteTiles[startX + 1, startY] = tileValues[startX + 1, startY];
					tiles[startX + 1, startY].GetComponent<Tile>().deleteTile();
					fxTiles[startX + 1, startY] = true;
				}
			} else { //VERTICAL
				if (startY > 0) {
					deleteTiles[startX, startY - 1] = tileValues[startX, startY - 1];
					tiles[startX, startY - 1].GetComponent<Tile>().deleteTile();
					fxTiles[startX, startY - 1] = true;
				}
				if (startY < (tilesY - 1)) {
					deleteTiles[startX, startY + 1] = tileValues[startX, startY + 1];
					tiles[startX, startY + 1].GetComponent<Tile>().deleteTile();
					fxTiles[startX, startY + 1] = true;
				}
			}
			
			// tileAmount starts at 3 even when a neighbour is off the board; at (3,3) the
			// diagonals add 3+3+4+3 = 13, so 16 tiles are scored.
			int tileAmount = 3;
			
			//DIAGONAL 1 - TOP LEFT
			bool stop = false;
			int diagonalX = startX;
			int diagonalY = startY;
			
			while (!stop) {
				diagonalX--;
				diagonalY--;
				
				if (diagonalX >= 0 && diagonalY >= 0) {
					deleteTiles[diagonalX, diagonalY] = tileValues[diagonalX, diagonalY];
					tiles[diagonalX, diagonalY].GetComponent<Tile>().deleteTile();
					fxTiles[diagonalX, diagonalY] = true;
					tileAmount++;
				} else {
					stop = true;
				}
			}
			
			//DIAGONAL 2 - TOP RIGHT
			stop = false;
			diagonalX = startX;
			diagonalY = startY;
			
			while (!stop) {
				diagonalX++;
				diagonalY--;
				
				if (diagonalX < tilesX && diagonalY >= 0) {
					deleteTiles[diagonalX, diagonalY] = tileValues[diagonalX, diagonalY];
					tiles[diagonalX, diagonalY].GetComponent<Tile>().deleteTile();
					fxTiles[diagonalX, diagonalY] = true;
					tileAmount++;
				} else {
					stop = true;
				}
			}
			
			//DIAGONAL 3 - BOTTOM RIGHT
			stop = false;
			diagonalX = startX;
			diagonalY = startY;
			
			while (!stop) {
				diagonalX++;
				diagonalY++;
				
				if (diagonalX < tilesX && diagonalY < tilesY) {
					deleteTiles[diagonalX, diagonalY] = tileValues[diagonalX, diagonalY];
					tiles[diagonalX, diagonalY].GetComponent<Tile>().deleteTile();
					fxTiles[diagonalX, diagonalY] = true;
					tileAmount++;
				} else {
					stop = true;
				}
			}
			
			//DIAGONAL 4 - BOTTOM LEFT
			stop = false;
			diagonalX = startX;
			diagonalY = startY;
			
			while (!stop) {
				diagonalX--;
				diagonalY++;
				
				if (diagonalX >= 0 && diagonalY < tilesY) {
					deleteTiles[diagonalX, diagonalY] = tileValues[diagonalX, diagonalY];
					tiles[diagonalX, diagonalY].GetComponent<Tile>().deleteTile();
					fxTiles[diagonalX, diagonalY] = true;
					tileAmount++;
				} else {
					stop = true;
				}
			}
			
			createCrossFX(startX, startY);
			
			float points = GlobalVars.POINTS_ONE_TILE_SPECIAL_STAR * tileAmount * scoreMultiplier * specialDoublePointsMultiplier;
			increaseScore(points);
			createScoreText(pos[0], pos[1], "+" + points, 0);
			
		} else if (pos[3] == 61) {
			// Horizontal clears the three full columns pos[0]-1 to pos[0]+1, and vertical clears
			// three full rows; a line beyond the board's edge is left out.
			if (pos[2] == 1) { //HORIZONTAL
				for (int i = Mathf.Max(pos[0] - 1, 0); i < Mathf.Min(pos[0] + 2, tilesX); i++) {
					for (int j = 0; j < tilesY; j++) {
						deleteTiles[i,j] = tileValues[i,j];
						tiles[i,j].GetComponent<Tile>().deleteTile();
						fxTiles[i,j] = true;
					}
				}
				if (pos[0] > 0) createSpecialFX(pos[0] - 1, pos[1], 61, true, true, false, false);
				createSpecialFX(pos[0], pos[1], 61, true, true, false, false);
				if (pos[0] < (tilesX - 1)) createSpecialFX(pos[0] + 1, pos[1], 61, true, true, false, false);
				
			} else { //VERTICAL
				for (int i = Mathf.Max(pos[1] - 1, 0); i < Mathf.Min(pos[1] + 2, tilesY); i++) {
					for (int j = 0; j < tilesX; j++) {
						deleteTiles[j,i] = tileValues[j,i];
						tiles[j,i].GetComponent<Tile>().deleteTile();
						fxTiles[j,i] = true;
					}
				}
				if (pos[1] > 0) createSpecialFX(pos[0], pos[1] - 1, 61, false, false, true, true);
				createSpecialFX(pos[0], pos[1], 61, false, false, true, true);
				if (pos[1] < (tilesY - 1)) createSpecialFX(pos[0], pos[1] + 1, 61, false, false, true, true);
			}
			
			// Points use a fixed 24 tiles, three lines of eight.
			float points = GlobalVars.POINTS_ONE_TILE_SPECIAL_LINE * 24 * scoreMultiplier * specialDoublePointsMultiplier;
			increaseScore(points);
			createScoreText(pos[0], pos[1], "+" + points, 0);
		} else {
			if (gameState != 5) {
				if (specialTilesDone && hasMatches()) {
					deleteAndCreateBlocks();
				}
			} else {
				if (_scriptTutorial.tutorialActive == 1) {
					Time.timeScale = 0.0f;
					_scriptTutorial.showTutorialMessage(2);
				} else if (_scriptTutorial.tutorialActive == 2) {
					_scriptTutorial.showTutorialMessage(5);
					if (specialTilesDone && hasMatches()) {
						deleteAndCreateBlocks();
					}
					StartCoroutine(_scriptTutorial.NextTutorialStep());
				} else if (_scriptTutorial.tutorialActive == 3) {
					_scriptTutorial.showTutorialMessage(7);
					if (specialTilesDone && hasMatches()) {
						deleteAndCreateBlocks();
					}
					StartCoroutine(_scriptTutorial.NextTutorialStep());
				} else if (_scriptTutorial.tutorialActive == 4) {
					if (specialTilesDone && hasMatches()) {
						_scriptTutorial.increaseMatches();
						deleteAndCreateBlocks();
						
						if (_scriptTutorial.tutorialMadeMatches == 3) {
							_scriptTutorial.showTutorialMessage(9);
							_scriptTutorial.tutorialMadeMatches = 0;
						}
					}
				} else if (_scriptTutorial.tutorialActive == 5) {
					Time.timeScale = 0.0f;
					_scriptTutorial.showTutorialMessage(11);
				} else if (_scriptTutorial.tutorialActive == 6) {
					_scriptTutorial.showTutorialMessage(13);
					if (specialTilesDone && hasMatches()) {
						deleteAndCreateBlocks();
					}
					StartCoroutine(_scriptTutorial.NextTutorialStep());
				} else if (_scriptTutorial.tutorialActive == 8) {
					_scriptTutorial.showTutorialMessage(16);
					if (specialTilesDone && hasMatches()) {
						deleteAndCreateBlocks();
					}
					StartCoroutine(_scriptTutorial.NextTutorialStep());
				}
			}
		}
		
		// Drag state is cleared only now, after the animation; idle stayed false from
		// createThirdTile until here, which blocked new touches.
		draggedTile = null;
		draggedTileScript = null;
		draggingDown = false;
		draggingLeft = false;
		draggingRight = false;
		draggingTop = false;
		
		thirdTileX = -1;
		thirdTileY = -1;
		
		idle = true;
	}
	
	/// <summary>
	/// Four in a row: specialTilesDone goes false to hold back the collapse while the three other
	/// tiles slide into the first cell of the run, then combineMatchTiles turns that cell into a
	/// bomb tile (40).
	/// </summary>
	void createMatch4Tile(int TileX, int TileY, bool horizontal) {
		specialTilesDone = false;

		if (horizontal) {
			// The collapse after the merge falls left for a horizontal run and up for a vertical
			// one.
			lastFallDirection = 4;
			for (int i = 1; i < 4; i++) {
				GameObject remainingTile = tiles[TileX + i, TileY];
				Tile tileS = remainingTile.GetComponent<Tile>();
				tileS.posX = TileX;
				tileS.animateTile();
				tileS.fallDirection = 4;
				tileS.fallTarget = gridPositions[TileX, TileY];
				LeanTween.moveLocal(remainingTile, gridPositions[TileX, TileY], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
			}
		} else {
			lastFallDirection = 1;
			for (int i = 1; i < 4; i++) {
				GameObject remainingTile = tiles[TileX, TileY + i];
				Tile tileS = remainingTile.GetComponent<Tile>();
				tileS.posY = TileY;
				tileS.animateTile();
				tileS.fallDirection = 1;
				tileS.fallTarget = gridPositions[TileX, TileY];
				LeanTween.moveLocal(remainingTile, gridPositions[TileX, TileY], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
			}
		}
		
		StartCoroutine(combineMatchTiles(TileX, TileY, horizontal, 40));
		checkMissions(7, -1, 0);
	}
	
	/// <summary>
	/// After the slide, replaces the tile at the target cell with the new special tile and reopens
	/// the collapse. The target's mark is cleared so the new tile survives, while the rest of the
	/// run stays marked and is removed.
	/// </summary>
	IEnumerator combineMatchTiles(int TileX, int TileY, bool horizontal, int tileType) {
		yield return new WaitForSeconds (timeAnimTileDrop);
		AudioController.Play("makeMatchTile");
		
		deleteTiles[TileX,TileY] = 0;
		removeTileNEW(tiles[TileX,TileY],TileX,TileY,tileValues[TileX,TileY], true);
		tiles[TileX,TileY] = null;
		
		//MAKE TILE
		createTile(TileX, TileY, gridPositions[TileX, TileY], tileType, false, gridPositions[TileX, TileY], lastFallDirection);
		// The new special counts toward the sparkling loop.
		currentSpecialTiles++;
		specialTilesDone = true;
		
		deleteAndCreateBlocks();
	}
	
	/// <summary>
	/// Five in a row: a star tile (50) forms at the middle cell. For a horizontal run at x 1..5 the
	/// target is x 3; tiles at 1 and 2 move +2 and +1, those at 4 and 5 move -1 and -2.
	/// </summary>
	void createMatch5Tile(int TileX, int TileY, bool horizontal) {
		specialTilesDone = false;
		
		int tileDestX = TileX;
		int tileDestY = TileY;

		if (horizontal) {
			tileDestX = TileX + 2;
		} else {
			tileDestY = TileY + 2;
		}
		
		if (horizontal) {
			for (int i = 0; i < 5; i++) {
				if (i != 2) {
					GameObject remainingTile = tiles[TileX + i, tileDestY];
					Tile tileS = remainingTile.GetComponent<Tile>();
					
					switch (i) {
					case 0:
						tileS.posX = tileS.posX + 2;
						tileS.fallDirection = 2;
						break;
					case 1:
						tileS.posX = tileS.posX + 1;
						tileS.fallDirection = 2;
						break;
					case 3:
						tileS.posX = tileS.posX - 1;
						tileS.fallDirection = 4;
						break;
					case 4:
						tileS.posX = tileS.posX - 2;
						tileS.fallDirection = 4;
						break;
					}
					
					tileS.animateTile();
					tileS.fallTarget = gridPositions[tileDestX, tileDestY];
					
					LeanTween.moveLocal(remainingTile, gridPositions[tileDestX, tileDestY], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
				}
			}
		} else {
			for (int i = 0; i < 5; i++) {
				if (i != 2) {
					GameObject remainingTile = tiles[tileDestX, TileY + i];
					Tile tileS = remainingTile.GetComponent<Tile>();
					
					switch (i) {
					case 0:
						tileS.posY = tileS.posY + 2;
						tileS.fallDirection = 3;
						break;
					case 1:
						tileS.posY = tileS.posY + 1;
						tileS.fallDirection = 3;
						break;
					case 3:
						tileS.posY = tileS.posY - 1;
						tileS.fallDirection = 1;
						break;
					case 4:
						tileS.posY = tileS.posY - 2;
						tileS.fallDirection = 1;
						break;
					}
					
					tileS.animateTile();
					tileS.fallTarget = gridPositions[tileDestX, tileDestY];
					
					LeanTween.moveLocal(remainingTile, gridPositions[tileDestX, tileDestY], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
				}
			}
		}
		
		StartCoroutine(combineMatchTiles(tileDestX, tileDestY, horizontal, 50));
		checkMissions(13, -1, 0);
	}
	
	/// <summary>
	/// Six to eight in a row: a line tile (60) forms at the fourth cell of the run, and each other
	/// tile moves by 3 - i cells toward it.
	/// </summary>
	void createMatch6Tile(int TileX, int TileY, bool horizontal, int matchLength) {
		specialTilesDone = false;
		
		int tileDestX = TileX;
		int tileDestY = TileY;
		
		if (horizontal) {
			tileDestX = TileX + 3;
		} else {
			tileDestY = TileY + 3;
		}
		
		if (horizontal) {
			for (int i = 0; i < matchLength; i++) {
				if (i != 3) {
					GameObject remainingTile = tiles[TileX + i, tileDestY];
					Tile tileS = remainingTile.GetComponent<Tile>();
					
					switch (i) {
					case 0:
						tileS.posX = tileS.posX + 3;
						tileS.fallDirection = 2;
						break;
					case 1:
						tileS.posX = tileS.posX + 2;
						tileS.fallDirection = 2;
						break;
					case 2:
						tileS.posX = tileS.posX + 1;
						tileS.fallDirection = 2;
						break;
					case 4:
						tileS.posX = tileS.posX - 1;
						tileS.fallDirection = 4;
						break;
					case 5:
						tileS.posX = tileS.posX - 2;
						tileS.fallDirection = 4;
						break;
					case 6:
						tileS.posX = tileS.posX - 3;
						tileS.fallDirection = 4;
						break;
					case 7:
						tileS.posX = tileS.posX - 4;
						tileS.fallDirection = 4;
						break;
					}
					tileS.animateTile();
					tileS.fallTarget = gridPositions[tileDestX, TileY];
					LeanTween.moveLocal(remainingTile, gridPositions[tileDestX, TileY], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
				}
			}
		} else {
			for (int i = 0; i < matchLength; i++) {
				if (i != 3) {
					GameObject remainingTile = tiles[tileDestX, TileY + i];
					Tile tileS = remainingTile.GetComponent<Tile>();
					
					switch (i) {
					case 0:
						tileS.posY = tileS.posY + 3;
						tileS.fallDirection = 3;
						break;
					case 1:
						tileS.posY = tileS.posY + 2;
						tileS.fallDirection = 3;
						break;
					case 2:
						tileS.posY = tileS.posY + 1;
						tileS.fallDirection = 3;
						break;
					case 4:
						tileS.posY = tileS.posY - 1;
						tileS.fallDirection = 1;
						break;
					case 5:
						tileS.posY = tileS.posY - 2;
						tileS.fallDirection = 1;
						break;
					case 6:
						tileS.posY = tileS.posY - 3;
						tileS.fallDirection = 1;
						break;
					case 7:
						tileS.posY = tileS.posY - 4;
						tileS.fallDirection = 1;
						break;
					}
					
					tileS.animateTile();
					tileS.fallTarget = gridPositions[tileDestX, tileDestY];
					LeanTween.moveLocal(remainingTile, gridPositions[tileDestX, tileDestY], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
				}
			}
		}
		StartCoroutine(combineMatchTiles(tileDestX, tileDestY, horizontal, 60));
		checkMissions(14, -1, 0);
	}

	/// <summary>
	/// Gates for deleteAndCreateBlocks: specialFxDone is false for 0.25 s while a beam or bomb
	/// effect plays, and specialTilesDone is false while a match-4, 5 or 6 merge animates.
	/// </summary>
	private bool specialFxDone = true;
	private bool specialTilesDone = true;

	/// <summary>
	/// Removes all marked cells and collapses the board, in the current drag direction or in
	/// lastFallDirection once idle. Each line is scanned from the side tiles fall toward;
	/// tilesRemoved counts gaps so far, each remaining tile moves that many cells, and new random
	/// tiles spawn beyond the opposite edge and tween in.
	/// </summary>
	public void deleteAndCreateBlocks() {
		int tilesRemoved = 0;

		if (specialFxDone && specialTilesDone) {
			// Any removal may create new matches, so the settled board is scanned again.
			tilesAlreadyChecked = false;
			
			// Falling down, e.g. a column with rows 5 and 6 marked: rows 0-4 move down two, and
			// new tiles for rows 1 and 0 start one and two tile heights above row 0.
			if ((idle && lastFallDirection == 3) || draggingDown) { //FALL DIRECTION = DOWN
				for(int i = 0; i < tilesX; i++) {
					tilesRemoved = 0;
					for (int j = (tilesY - 1); j >= 0; j--) {
						if (deleteTiles[i,j] > 0) {
							tilesRemoved++;
							removeTileNEW(tiles[i,j],i,j,tileValues[i,j],false);
							tiles[i,j] = null;
							tileValues[i,j] = -1;
							deleteTiles[i,j] = 0;
						} else if (deleteTiles[i,j] == 0 && tilesRemoved > 0) {
							GameObject remainingTile = tiles[i,j];
							Tile tileS = remainingTile.GetComponent<Tile>();
							tileS.posY = tileS.posY + tilesRemoved;
							
							tileS.animateTile();
							tileS.fallDirection = 3;
							tileS.fallTarget = gridPositions[i, j + tilesRemoved];
							LeanTween.moveLocal(remainingTile, gridPositions[i, j + tilesRemoved], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
							tiles[i,j + tilesRemoved] = remainingTile;
							tileValues[i,j + tilesRemoved] = tileS.tileType;
						}
					}
					if (tilesRemoved > 0) {
						for (int k= 1; k <= tilesRemoved; k++) {
							Vector3 entity = new Vector3(gridPositions[i,0].x, gridPositions[i,0].y + k * tileSizeY, gridPositions[i,0].z);			
							createTile(i, tilesRemoved - k, entity, GetRandomTile(), true, gridPositions[i, tilesRemoved - k], 3); 
						}
					}
				}
			} else if ((idle && lastFallDirection == 1) || draggingTop) {  //FALL DIRECTION = TOP
				for(int i = 0; i < tilesX; i++) {
					tilesRemoved = 0;
					for (int j = 0; j < tilesY; j++) {
						if (deleteTiles[i,j] > 0) {
							tilesRemoved++;
							removeTileNEW(tiles[i,j],i,j,tileValues[i,j],false);
							tiles[i,j] = null;
							tileValues[i,j] = -1;
							deleteTiles[i,j] = 0;
						} else if (deleteTiles[i,j] == 0 && tilesRemoved > 0) {
							GameObject remainingTile = tiles[i,j];
							Tile tileS = remainingTile.GetComponent<Tile>();
							tileS.posY = tileS.posY - tilesRemoved;
							
							tileS.animateTile();
							tileS.fallDirection = 1;
							tileS.fallTarget = gridPositions[i, j - tilesRemoved];
							LeanTween.moveLocal(remainingTile, gridPositions[i, j - tilesRemoved], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
							tiles[i,j - tilesRemoved] = remainingTile;
							tileValues[i,j - tilesRemoved] = tileS.tileType;
						}
					}
					if (tilesRemoved > 0) {
						for (int k= 1; k <= tilesRemoved; k++) {
							Vector3 entity = new Vector3(gridPositions[i, tilesY -1].x, gridPositions[i, tilesY - 1].y - k * tileSizeY, gridPositions[i, tilesY - 1].z);
							createTile(i, ((tilesY - 1) - tilesRemoved + k), entity, GetRandomTile(), true, gridPositions[i, ((tilesY - 1) - tilesRemoved + k)], 1);
						}
					}
				}
			} else if ((idle && lastFallDirection == 2) || draggingRight) { //FALL DIRECTION = RIGHT
				for(int i = 0; i < tilesY; i++) {
					tilesRemoved = 0;
					for (int j = (tilesX - 1); j >= 0; j--) {
						if (deleteTiles[j,i] > 0) {
							tilesRemoved++;
							removeTileNEW(tiles[j,i],j,i,tileValues[j,i],false);
							tiles[j,i] = null;
							tileValues[j,i] = -1;
							deleteTiles[j,i] = 0;
						} else if (deleteTiles[j,i] == 0 && tilesRemoved > 0) {
							GameObject remainingTile = tiles[j,i];
							Tile tileS = remainingTile.GetComponent<Tile>();
							tileS.posX = tileS.posX + tilesRemoved;
							
							tileS.animateTile();
							tileS.fallDirection = 2;
							tileS.fallTarget = gridPositions[j + tilesRemoved, i];
							LeanTween.moveLocal(remainingTile, gridPositions[j + tilesRemoved, i], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
							tiles[j + tilesRemoved,i] = remainingTile;
							tileValues[j + tilesRemoved,i] = tileS.tileType;
						}
					}
					if (tilesRemoved > 0) {
						for (int k= 1; k <= tilesRemoved; k++) {
							Vector3 entity = new Vector3(gridPositions[0, i].x-(k * tileSizeX), gridPositions[0, i].y, gridPositions[0, i].z);		
							createTile(tilesRemoved - k,i, entity, GetRandomTile(), true, gridPositions[(tilesRemoved - k), i], 2); 
						}
					}
				}
			} else if ((idle && lastFallDirection == 4) || draggingLeft) {  //FALL DIRECTION = LEFT
				for(int i = 0; i < tilesY; i++) {
					tilesRemoved = 0;
					for (int j = 0; j < tilesX; j++) {
						if (deleteTiles[j,i] > 0) {
							tilesRemoved++;
							removeTileNEW(tiles[j,i],j,i,tileValues[j,i],false);
							tiles[j,i] = null;
							tileValues[j,i] = -1;
							deleteTiles[j,i] = 0;
						} else if (deleteTiles[j,i] == 0 && tilesRemoved > 0) {
							GameObject remainingTile = tiles[j,i];
							Tile tileS = remainingTile.GetComponent<Tile>();
							tileS.posX = tileS.posX - tilesRemoved;
							
							tileS.animateTile();
							tileS.fallDirection = 4;
							tileS.fallTarget = gridPositions[j - tilesRemoved, i];
							LeanTween.moveLocal(remainingTile, gridPositions[(j - tilesRemoved), i], timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine});
							tiles[j - tilesRemoved,i] = remainingTile;
							tileValues[j - tilesRemoved,i] = tileS.tileType;
						}
					}
					if (tilesRemoved > 0) {
						for (int k= 1; k <= tilesRemoved; k++) {
							Vector3 entity = new Vector3(gridPositions[(tilesX - 1), i].x + (k * tileSizeX), gridPositions[0, i].y, gridPositions[0, i].z);				
							createTile((((tilesX - 1) - tilesRemoved + k)), i, entity, GetRandomTile(), true, gridPositions[((tilesX - 1) - tilesRemoved + k), i], 4); 
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes a pooled tile for the type, registers it in tiles and tileValues at (posX, posY),
	/// parents it under the board and resets its transform and collider. Specials get FX and sound
	/// in state 1 and have FX off in state 4 while the board waits to drop.
	/// </summary>
	private GameObject createTile(int posX, int posY, Vector3 position, int tileType, bool isAnimating, Vector3 fallTarget, int fallDirection) {
		GameObject tileObject = null;
		Quaternion tilePosition = Quaternion.identity;
		if (Rotation > 0) {
			tilePosition.eulerAngles = new Vector3(0, 0, Rotation);
		}
		
		tileObject = tilePoolScript.getTile(tileType);
		
		Tile tileScript = tileObject.GetComponent<Tile>();
		
		tiles[posX, posY] = tileObject;
		tileValues[posX, posY] = tileType;
		
		tileObject.transform.parent = ingameMarbles.transform;
		tileObject.transform.localPosition = position;
		tileObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		tileObject.transform.rotation = tilePosition;
		tileObject.collider.enabled = true;

		tileScript.isDeleted = false;
		tileScript.player = player;
		tileScript.posX = posX;
		tileScript.posY = posY;
		tileScript.leftTopCorner = new Vector3(leftTopCorner.x-tileSizeX, leftTopCorner.y+tileSizeY, leftTopCorner.z);
		tileScript.rightBottomCorner = rightBottomCorner;
		
		if (gameState == 1) {
			switch(tileType) {
			case 20:
				tileScript.enableFX();
				AudioController.Play("special-appear");
				break;
			case 30:
				tileScript.enableFX();
				AudioController.Play("special-appear");
				break;
			case 40:
				tileScript.enableFX();
				AudioController.Play("special-appear");
				break;
			case 50:
				tileScript.enableFX();
				AudioController.Play("special-appear");
				break;
			case 60:
				tileScript.enableFX();
				AudioController.Play("special-appear");
				break;
			case 70:
				tileScript.enableFX();
				AudioController.Play("special-appear");
				break;	
			}
		} else if (gameState == 4) {
			switch(tileType) {
			case 20:
				tileScript.disableFX();
				break;
			case 30:
				tileScript.disableFX();
				break;
			case 40:
				tileScript.disableFX();
				break;
			case 50:
				tileScript.disableFX();
				break;
			case 60:
				tileScript.disableFX();
				break;
			case 70:
				tileScript.disableFX();
				break;	
			}
		}
		
		tileScript.isAnimating = isAnimating;
		
		// Animated tiles tween from position to fallTarget, and doneAnimating is called on the
		// tile when it lands.
		if (isAnimating) {
			tileScript.animateTile();
			tileScript.fallTarget = fallTarget;
			tileScript.fallDirection = fallDirection;
			
			LeanTween.moveLocal(tileObject, fallTarget, timeAnimTileDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "doneAnimating", "onCompleteTarget", tileObject});
		} else {
			tileScript.fallTarget = new Vector3(0, 0, 0);
			tileScript.fallDirection = 0;
		}
		
		return tileObject;
	}
	
	/// <summary>
	/// Replaces the whole board with a new random one without three-in-a-rows, lifts it and drops
	/// it; reshuffleTilesAnimated sets tilesReady when it lands.
	/// </summary>
	private void ReShuffle() {
		tilesAlreadyChecked = false;
		
		StartCoroutine( showNotification(Localization.Localize("No more moves!")) );
		deleteVisibleTiles();
		
		ingameMarbles.transform.localPosition = new Vector3(-160.0f, 320.0f, 18.0f);
		
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				int tileType = GetRandomTile();
				
				if (i >= 2 || j >= 2) {
					if (tileType < 20) {
						bool stop = false;
						while (!stop) {
							if ((j >= 2 && tileValues[j-2,i] == tileType && tileValues[j-1,i] == tileType) || (i >= 2 && tileValues[j,i-2] == tileType && tileValues[j,i-1] == tileType)) {
								tileType = GetRandomTile();
								stop = false;
							} else {
								stop = true;
							}
						}
					}
				}
				
				Vector3 entity = new Vector3(leftTopCorner.x+j*tileSizeX, leftTopCorner.y-i*tileSizeY, leftTopCorner.z);				
				
				createTile(j, i, entity, tileType, false, entity, lastFallDirection);
				gridPositions[j,i] = entity;
				deleteTiles[j,i] = 0;
				fxTiles[j,i] = false;
			}
		}

		//PLAY ALL SPECIAL APPEAR FX
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				// Specials on the new board get their appear effect and sound.
				Tile thisScript = tiles[j, i].GetComponent<Tile>();
				
				switch (thisScript.tileType) {
				case 20:
					thisScript.enableFX();
					AudioController.Play("special-appear");
					break;
				case 30:
					thisScript.enableFX();
					AudioController.Play("special-appear");
					break;
				case 40:
					thisScript.enableFX();
					AudioController.Play("special-appear");
					break;
				case 50:
					thisScript.enableFX();
					AudioController.Play("special-appear");
					break;
				case 60:
					thisScript.enableFX();
					AudioController.Play("special-appear");
					break;
				case 70:
					thisScript.enableFX();
					AudioController.Play("special-appear");
					break;			
				}
			}
		}
		
		LeanTween.moveLocal(ingameMarbles, new Vector3(-160.0f, 0.0f, ingameMarbles.transform.localPosition.z), timeAnimBoardDrop, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInOutSine, "onComplete", "reshuffleTilesAnimated", "onCompleteTarget", gameObject});
	}
	
	/// <summary>
	/// Marks every match and scores it, returning true when any was found. Horizontal runs are
	/// checked first; for each column of a run, a vertical run of 3 or more through that row makes
	/// an L, T or X bonus shape, whose beams clear whole lines. Runs without a shape become plain
	/// matches, and 4, 5 or 6+ also start a bomb, star or line merge. A vertical pass then handles
	/// the remaining columns.
	/// </summary>
	public bool hasMatches() {
		bool matchesFound = false;
		int sameTileType = 1;
		int verticalCounter = 0;
		int restartVerticalCheck = -1;
		int doubleColumnStartMatch = -1;
		bool doubleMatchColumn = false;
		bool bonusMatchOccured = false;
		float pointValue = 0.0f;
		string displayPointValue = "";
		int tileValue = -1;
		
		//HORIZONTAL SEARCH
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				tileValue = tileValues[j, i];
				// Start of a run: a plain colour not yet marked, with two more equal cells to the
				// right.
				if (tileValue < 20 && deleteTiles[j, i] == 0 && j < (tilesX - 2) && AllEqual<int>(tileValues[j, i], tileValues[j + 1, i], tileValues[j + 2, i])) {
					matchesFound = true;
					sameTileType = 3;
					
					// Extends the run as far as the colour continues, up to the board edge.
					if (j + 3 <= (tilesX - 1)) {
						for (int k = (j + 3); k < tilesX; k++) {
							if (tileValues[k, i] == tileValue) {
								sameTileType++;
							} else {
								break;
							}
						}
					}
					
					bonusMatchOccured = false;
					int tmp_i = 0;
					// Last column of the run.
					doubleColumnStartMatch = j + sameTileType - 1;
					
					for (int l = 0; l < sameTileType; l++) {
						tmp_i = j + l;
						deleteTiles[tmp_i, i] = tileValues[tmp_i, i];
						tiles[tmp_i, i].GetComponent<Tile>().deleteTile();
						
						verticalCounter = 0;
						doubleMatchColumn = false;
						
						// Scans this column from the top for the vertical run that passes through
						// row i.
						for (int z = 0; z < tilesY; z++) {
							if (z == i) {
								doubleMatchColumn = true;
							}
							
							// restartVerticalCheck holds the lowest row of the vertical run so
							// far; above row i a break resets the count, and at or below row i the
							// first break, or the bottom row, ends the scan.
							if (tileValues[tmp_i, z] == tileValue) {
								verticalCounter++;
								restartVerticalCheck = z;
							} else if (tileValues[tmp_i, z] != tileValue && !doubleMatchColumn) {
								verticalCounter = 0;
								restartVerticalCheck = -1;
							}
							
							if (doubleMatchColumn) {
								if (tileValues[tmp_i, z] != tileValue || z == (tilesY - 1)) {
									if (verticalCounter >= 3) {
										bonusMatchOccured = true;
										
										//X-SHAPE
										if (tmp_i > j && tmp_i < doubleColumnStartMatch && restartVerticalCheck > i && (restartVerticalCheck - verticalCounter + 1) < i) {
											pointValue = (GlobalVars.POINTS_BONUS_X_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												((tilesX + tilesY) - (sameTileType + verticalCounter)) * GlobalVars.POINTS_ONE_TILE) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusXShapes++;
											createSpecialFX(tmp_i, i, tileValues[tmp_i, i], true, true, true, true);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(tmp_i, i, displayPointValue, 3, tileValues[tmp_i, i]);
										}
										//T-SHAPE
										else if (tmp_i > j && tmp_i < doubleColumnStartMatch && restartVerticalCheck > i && (restartVerticalCheck - verticalCounter + 1) == i) {
											pointValue = (GlobalVars.POINTS_BONUS_T_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(tilesX - sameTileType) * GlobalVars.POINTS_ONE_TILE +
												(tilesY - i - verticalCounter) * GlobalVars.POINTS_ONE_TILE) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusTShapes++;
											createSpecialFX(tmp_i, i, tileValues[tmp_i, i], false, true, true, true);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(tmp_i, i, displayPointValue, 2, tileValues[tmp_i, i]);
										}
										//T-SHAPE
										else if (tmp_i > j && tmp_i < doubleColumnStartMatch && restartVerticalCheck == i) {
											pointValue = (GlobalVars.POINTS_BONUS_T_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(tilesX - sameTileType) * GlobalVars.POINTS_ONE_TILE +
												((tilesY - verticalCounter) - (tilesY - 1 - i)) * GlobalVars.POINTS_ONE_TILE) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusTShapes++;
											createSpecialFX(tmp_i, i, tileValues[tmp_i, i], true, false, true, true);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(tmp_i, i, displayPointValue, 2, tileValues[tmp_i, i]);
										}
										//T-SHAPE
										else if (tmp_i == j && restartVerticalCheck > i && (restartVerticalCheck - verticalCounter + 1) < i) {
											pointValue = (GlobalVars.POINTS_BONUS_T_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(tilesX - sameTileType - tmp_i) * GlobalVars.POINTS_ONE_TILE +
												(tilesY - verticalCounter) * GlobalVars.POINTS_ONE_TILE ) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusTShapes++;
											createSpecialFX(tmp_i, i, tileValues[tmp_i, i], true, true, false, true);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(tmp_i, i, displayPointValue, 2, tileValues[tmp_i, i]);
										}
										//T-SHAPE
										else if (tmp_i == doubleColumnStartMatch && restartVerticalCheck > i && (restartVerticalCheck - verticalCounter + 1) < i) {
											pointValue = (GlobalVars.POINTS_BONUS_T_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(doubleColumnStartMatch - sameTileType + 1) * GlobalVars.POINTS_ONE_TILE +
												(tilesY - verticalCounter)  * GlobalVars.POINTS_ONE_TILE ) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusTShapes++;
											createSpecialFX(doubleColumnStartMatch, i, tileValues[doubleColumnStartMatch, i], true, true, true, false);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(doubleColumnStartMatch, i, displayPointValue, 2, tileValues[tmp_i, i]);
										}
										//L-SHAPE
										else if (tmp_i == j && restartVerticalCheck == i) {
											pointValue = (GlobalVars.POINTS_BONUS_L_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(tilesX - sameTileType - tmp_i) * GlobalVars.POINTS_ONE_TILE +
												((tilesY - verticalCounter) - (tilesY - 1 - i)) * GlobalVars.POINTS_ONE_TILE) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusLShapes++;
											createSpecialFX(tmp_i, i, tileValues[tmp_i, i], true, false, false, true);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(tmp_i, i, displayPointValue, 1, tileValues[tmp_i, i]);
										}
										//L-SHAPE
										else if (tmp_i == j && restartVerticalCheck > i && (restartVerticalCheck - verticalCounter + 1) == i) { 
											pointValue = (GlobalVars.POINTS_BONUS_L_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(tilesX - sameTileType - tmp_i) * GlobalVars.POINTS_ONE_TILE +
												(tilesY - verticalCounter - i) * GlobalVars.POINTS_ONE_TILE) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusLShapes++;
											createSpecialFX(tmp_i, i, tileValues[tmp_i, i], false, true, false, true);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(tmp_i, i, displayPointValue, 1, tileValues[tmp_i, i]);
										}
										//L-SHAPE
										else if (tmp_i == doubleColumnStartMatch && restartVerticalCheck == i) {
											pointValue = (GlobalVars.POINTS_BONUS_L_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(doubleColumnStartMatch - sameTileType + 1) * GlobalVars.POINTS_ONE_TILE +
												(tilesY - verticalCounter - (tilesY - 1 - i)) * GlobalVars.POINTS_ONE_TILE) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusLShapes++;
											createSpecialFX(doubleColumnStartMatch, i, tileValues[doubleColumnStartMatch, i], true, false, true, false);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(doubleColumnStartMatch, i, displayPointValue, 1, tileValues[tmp_i, i]);
										}
										//L-SHAPE
										else if (tmp_i == doubleColumnStartMatch && restartVerticalCheck > i && (restartVerticalCheck - verticalCounter + 1) == i) {
											pointValue = (GlobalVars.POINTS_BONUS_L_SHAPE +
												5 * GlobalVars.POINTS_ONE_TILE_BONUS_SHAPE +
												(((sameTileType + verticalCounter - 1) - 5) * GlobalVars.POINTS_EXTRA_TILE_BONUS_SHAPE) +
												(doubleColumnStartMatch - sameTileType + 1) * GlobalVars.POINTS_ONE_TILE +
												(restartVerticalCheck - verticalCounter + 1) * GlobalVars.POINTS_ONE_TILE ) * scoreMultiplier * specialDoublePointsMultiplier;
											increaseScore(pointValue);
											amountBonusLShapes++;
											createSpecialFX(doubleColumnStartMatch, i, tileValues[doubleColumnStartMatch, i], false, true, true, false);
											displayPointValue = "+" + pointValue;
											createSpecialScoreText(doubleColumnStartMatch, i, displayPointValue, 1, tileValues[tmp_i, i]);
										}
										
										//DOUBLE MATCH REMOVAL
										for (int m = restartVerticalCheck; m > (restartVerticalCheck - verticalCounter); m--) {
												deleteTiles[tmp_i, m] = tileValues[tmp_i, m];
												tiles[tmp_i, m].GetComponent<Tile>().deleteTile();
										}
									}
									restartVerticalCheck = -1;
									verticalCounter = 0;
									break;
								}
							}
						}
					}
					
					//LINES
					if (!bonusMatchOccured) {
						if (sameTileType >= 6) {
							if (gameState != 5) {
								createMatch6Tile(j, i, true, sameTileType);
							}
							float points = 0.0f;
							switch(sameTileType) {
							case 6:
								points = GlobalVars.POINTS_MATCH_6 * scoreMultiplier * specialDoublePointsMultiplier;
								break;
							case 7:
								points = GlobalVars.POINTS_MATCH_7 * scoreMultiplier * specialDoublePointsMultiplier;
								break;
							case 8:
								points = GlobalVars.POINTS_MATCH_8 * scoreMultiplier * specialDoublePointsMultiplier;
								break;
							}
							increaseScore(points);
							// The label appears over the fourth cell of the run.
							createScoreText(j + 3, i, "+" + points, tileValue);
							fxTiles[j + 0, i] = true;
							fxTiles[j + 1, i] = true;
							fxTiles[j + 2, i] = true;
							fxTiles[j + 3, i] = true;
							fxTiles[j + 4, i] = true;
							fxTiles[j + 5, i] = true;
						} else if (sameTileType == 5) {
							if (gameState != 5) {
								createMatch5Tile(j, i, true);
							}
							float points = GlobalVars.POINTS_MATCH_5 * scoreMultiplier * specialDoublePointsMultiplier;
							increaseScore(points);
							createScoreText(j + 2, i, "+" + points, tileValue);
							fxTiles[j + 0, i] = true;
							fxTiles[j + 1, i] = true;
							fxTiles[j + 2, i] = true;
							fxTiles[j + 3, i] = true;
							fxTiles[j + 4, i] = true;
						} else if (sameTileType == 4) {
							if (gameState != 5) {
								createMatch4Tile(j, i, true);
							}
							float points = GlobalVars.POINTS_MATCH_4 * scoreMultiplier * specialDoublePointsMultiplier;
							increaseScore(points);
							createScoreText(j + 1, i, "+" + points, tileValue);
							fxTiles[j + 0, i] = true;
							fxTiles[j + 1, i] = true;
							fxTiles[j + 2, i] = true;
							fxTiles[j + 3, i] = true;
						} else {
							//3 MATCH, DO NOTHING SPECIAL
							AudioController.Play("match3");
							float points = GlobalVars.POINTS_MATCH_3 * scoreMultiplier * specialDoublePointsMultiplier;
							increaseScore(points);
							createScoreText(j + 1, i, "+" + points, tileValue);
							fxTiles[j + 0, i] = true;
							fxTiles[j + 1, i] = true;
							fxTiles[j + 2, i] = true;
						}
					}
				}
			}
		}
		//VERTICAL SEARCH
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				tileValue = tileValues[j, i];
				if (tileValue < 20 && deleteTiles[j, i] == 0 && i < (tilesY - 2) && AllEqual<int>(tileValues[j, i], tileValues[j, i + 1], tileValues[j, i + 2])) {
					matchesFound = true;
					verticalCounter = 3;
					
					if (i + 3 <= (tilesY - 1)) {
						for (int k = (i + 3); k < tilesY; k++) {
							if (tileValues[j, k] == tileValue) {
								verticalCounter++;
							} else {
								break;
							}
						}
					}
					
					//DELETE
					for (int l = 0; l < verticalCounter; l++) {
						deleteTiles[j, i + l] = tileValues[j, i + l];
						tiles[j, i + l].GetComponent<Tile>().deleteTile();
						fxTiles[j, i + l] = true;
					}
					
					//SPECIAL BLOCK
					if (verticalCounter >= 6) {
						if (gameState != 5) {
							createMatch6Tile(j, i, false, verticalCounter);
						}
						float points = 0.0f;
						switch(verticalCounter) {
						case 6:
							points = GlobalVars.POINTS_MATCH_6 * scoreMultiplier * specialDoublePointsMultiplier;
							break;
						case 7:
							points = GlobalVars.POINTS_MATCH_7 * scoreMultiplier * specialDoublePointsMultiplier;
							break;
						case 8:
							points = GlobalVars.POINTS_MATCH_8 * scoreMultiplier * specialDoublePointsMultiplier;
							break;
						}
						increaseScore(points);
						createScoreText(j, i + 3, "+" + points, tileValue);
					} else if (verticalCounter == 5) {
						if (gameState != 5) {
							createMatch5Tile(j, i, false);
						}
						float points = GlobalVars.POINTS_MATCH_5 * scoreMultiplier * specialDoublePointsMultiplier;
						increaseScore(points);
						createScoreText(j, i + 2, "+" + points, tileValue);
					} else if (verticalCounter == 4) {
						// Tutorial step 8 is allowed to make a bomb tile.
						if (gameState != 5 || (gameState == 5 && _scriptTutorial.tutorialActive == 8)) {
							createMatch4Tile(j, i, false);
						}
						float points = GlobalVars.POINTS_MATCH_4 * scoreMultiplier * specialDoublePointsMultiplier;
						increaseScore(points);
						createScoreText(j, i + 1, "+" + points, tileValue);
					} else {
						AudioController.Play("match3");
						float points = GlobalVars.POINTS_MATCH_3 * scoreMultiplier * specialDoublePointsMultiplier;
						increaseScore(points);
						createScoreText(j, i + 1, "+" + points, tileValue);
					}
					verticalCounter = 0;
				}
			}
		}

		return matchesFound;
	}
	
	/// <summary>
	/// Shows a floating label over a cell in the colour of the tile value (0 white); other values
	/// keep the colour the label was reset to in animScoreTextDone. Nothing shows when every label
	/// is busy.
	/// </summary>
	void createScoreText(int posX, int posY, string scoreText, int tileValue) {
		Vector3 scorePosition = new Vector3(deviceOffset + gridPositions[posX, posY].x, gridPositions[posX, posY].y, gridPositions[posX, posY].z);
		
		int scoretextIndex = GetAvailableScoreText(false);
		
		if (scoretextIndex > -1) {
			UILabel scoretextObject = scoretextObjects[scoretextIndex].transform.Find ("Label").GetComponent<UILabel> ();
			scoretextObject.text = scoreText;
			
			switch (tileValue) {
			case 0:
				scoretextObject.color = GlobalVars.COLOR_FULL;
				break;
			case 1:
				scoretextObject.color = GlobalVars.COLOR_TILE_1;
				break;
			case 2:
				scoretextObject.color = GlobalVars.COLOR_TILE_2;
				break;
			case 3:
				scoretextObject.color = GlobalVars.COLOR_TILE_3;
				break;
			case 4:
				scoretextObject.color = GlobalVars.COLOR_TILE_4;
				break;
			case 5:
				scoretextObject.color = GlobalVars.COLOR_TILE_5;
				break;
			case 6:
				scoretextObject.color = GlobalVars.COLOR_TILE_6;
				break;
			case 7:
				scoretextObject.color = GlobalVars.COLOR_TILE_7;
				break;
			}
			
			scoretextObjects[scoretextIndex].transform.localPosition = scorePosition;
			NGUITools.SetActive(scoretextObjects[scoretextIndex], true);
			
			// Floats up half a tile, then animScoreTextDone hides the label and frees its slot.
			LeanTween.moveLocal(scoretextObjects[scoretextIndex], new Vector3(scorePosition.x, scorePosition.y + tileSizeY * 0.5f, scorePosition.z), timeAnimScoreText, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInBack, "onComplete", "animScoreTextDone", "onCompleteTarget", gameObject, "onCompleteParam", scoretextIndex});
		}
	}
	
	/// <summary>
	/// Bonus-shape version: larger rise and the bonus label pool; shape 1 is L, 2 T, 3 X.
	/// </summary>
	void createSpecialScoreText(int posX, int posY, string scoreText, int shape, int tileValue) {
		Vector3 scorePosition = new Vector3(deviceOffset + gridPositions[posX, posY].x, gridPositions[posX, posY].y, gridPositions[posX, posY].z);
		
		int scoretextIndex = GetAvailableScoreText(true);
		
		if (scoretextIndex > -1) {
			UILabel scoretextObject = scoretextBonusObjects[scoretextIndex].transform.Find ("Label").GetComponent<UILabel> ();
			scoretextObject.text = scoreText;
			
			switch (tileValue) {
			case 0:
				scoretextObject.color = GlobalVars.COLOR_FULL;
				break;
			case 1:
				scoretextObject.color = GlobalVars.COLOR_TILE_1;
				break;
			case 2:
				scoretextObject.color = GlobalVars.COLOR_TILE_2;
				break;
			case 3:
				scoretextObject.color = GlobalVars.COLOR_TILE_3;
				break;
			case 4:
				scoretextObject.color = GlobalVars.COLOR_TILE_4;
				break;
			case 5:
				scoretextObject.color = GlobalVars.COLOR_TILE_5;
				break;
			case 6:
				scoretextObject.color = GlobalVars.COLOR_TILE_6;
				break;
			case 7:
				scoretextObject.color = GlobalVars.COLOR_TILE_7;
				break;
			}
			
			scoretextBonusObjects[scoretextIndex].transform.localPosition = scorePosition;
			NGUITools.SetActive(scoretextBonusObjects[scoretextIndex], true);
			
			LeanTween.moveLocal(scoretextBonusObjects[scoretextIndex], new Vector3(scorePosition.x, scorePosition.y + tileSizeY, scorePosition.z), timeAnimScoreText, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInBack, "onComplete", "animScoreTextBonusDone", "onCompleteTarget", gameObject, "onCompleteParam", scoretextIndex});
		}
		
		// Mission trigger 6 fires even when no label was free.
		checkMissions(6, -1, shape);
	}
	
	/// <summary>
	/// True when any two horizontally or vertically adjacent cells hold the same value, since a
	/// move only needs an equal tile behind the dragged one. lastTileType resets at each line end
	/// so pairs do not wrap across lines.
	/// </summary>
	public bool canMakeMoves() {
		int lastTileType = -1;
		int tileType = -1;
		
		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				tileType = tileValues[j,i];
				if (lastTileType != -1) {
					if (lastTileType == tileType) {
						return true;
					}
				}
				lastTileType = tileType;
			}
			lastTileType = -1;
		}
		lastTileType = -1;
		for (int i = 0; i < tilesX; i++) {
			for (int j = 0; j < tilesY; j++) {
				tileType = tileValues[i,j];
				if (lastTileType != -1) {
					if (lastTileType == tileType) {
						return true;
					}
				}
				lastTileType = tileType;
			}
			lastTileType = -1;
		}
		return false;
	}


	/// <summary>
	/// Draws the type for a new tile; the source depends on gameState and tutorial progress.
	/// </summary>
	private int GetRandomTile() {
		int tileType = 0;
		
		// Normal play (and the extra-time window) uses the weighted table, e.g. a draw of 0.98 on
		// the standard table passes 0.9725 and lands in the next 0.01, giving 20.
		if ((!firstGameAfterTutorial1 && (gameState == 1 || gameState == 0 || gameState == 4 || gameState == 6)) || gameState == 7)  {
			switch (RandomNumber(tileProbabilities)) {
			case 0:
				tileType = Random.Range(1, 8);
				break;
			case 1:
				tileType = 20;
				break;
			case 2:
				tileType = 30;
				break;
			case 3:
				tileType = 70;
				break;
			}

			// Bonus tiles are capped: 70 turns plain once the gem cap is reached, and any bonus
			// turns plain when currentBonusTiles reaches maxBonusTiles; otherwise the count goes
			// up.
			if (tileType == 20 || tileType == 30 || tileType == 70) {
				if (tileType == 70 && amountBonusGems >= GlobalVars.MAX_INGAME_GEMS) {
					tileType = UnityEngine.Random.Range(1, 8);
				} else if (currentBonusTiles >= maxBonusTiles) {
					tileType = UnityEngine.Random.Range(1, 8);
				} else {
					currentBonusTiles++;
				}
			}
		} else if (firstGameAfterTutorial1 || gameState == 3) {
			tileType = Random.Range(1, 8);
		} else if (gameState == 5) {
			if (_scriptTutorial.tutorialActive == 4 || _scriptTutorial.tutorialActive == 10) {
				tileType = Random.Range(1, 8);
			} else {
				tileType = _scriptTutorial.getNextMarble();
			}
		}
		return tileType;
	}
	
	/// <summary>
	/// Mouse raycast against hitLayerMask; null when nothing is hit.
	/// </summary>
	public GameObject GetClickedGameObject() {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, Mathf.Infinity, hitLayerMask)) {
			return hit.transform.gameObject;
		}
		
		return null;
	}
	
	/// <summary>
	/// Same raycast from a touch position; Update uses this one.
	/// </summary>
	public GameObject GetTouchedGameObject(Touch finger) {
		Ray ray = Camera.main.ScreenPointToRay(finger.position);
		RaycastHit hit2d;

		if (Physics.Raycast(ray, out hit2d, Mathf.Infinity, hitLayerMask)) {
			return hit2d.transform.gameObject;
		}
		
		return null;
	}
	
	/// <summary>
	/// Shows the icon for a mode: an existing slot for that mode is reused, otherwise the first
	/// free slot gets the mode's sprite.
	/// </summary>
	private void activateSpecialMode(int mode) {
		int index = getIngameSpecialModeIndex(mode);
		if (index == -1) {
			GameObject icon = getAvailableIngameSpecialmodeIcon(mode);
			switch(mode) {
			case 1:
				icon.GetComponent<UISprite>().spriteName = "ingame-icon-40";
				break;
			case 2:
				icon.GetComponent<UISprite>().spriteName = "ingame-icon-50";
				break;
			case 3:
				icon.GetComponent<UISprite>().spriteName = "ingame-icon-60";
				break;
			case 4:
				icon.GetComponent<UISprite>().spriteName = "ingame-icon-double";
				break;
			}
			icon.SetActive(true);
		} else {
			GameObject icon = ingameSpecialModeIcons[index];
			icon.SetActive(true);
		}
	}
	
	/// <summary>
	/// Hides the mode's icon and frees its slot.
	/// </summary>
	private void deactivateSpecialMode(int mode) {
		int index = getIngameSpecialModeIndex(mode);
		ingameSpecialModeIcons[index].SetActive(false);
		ingameSpecialModeIconIndexes[index] = 0;
	}
	
	/// <summary>
	/// Slot showing the mode, or -1 when none does.
	/// </summary>
	private int getIngameSpecialModeIndex(int mode) {
		for (int i = 0; i < ingameSpecialModeIconIndexes.Length; i++) {
			if (ingameSpecialModeIconIndexes[i] == mode) {
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Claims the first free slot for the mode; null when all four are taken.
	/// </summary>
	private GameObject getAvailableIngameSpecialmodeIcon(int mode) {
		for (int i = 0; i < ingameSpecialModeIconIndexes.Length; i++) {
			if (ingameSpecialModeIconIndexes[i] == 0) {
				ingameSpecialModeIconIndexes[i] = mode;
				return ingameSpecialModeIcons[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// LeanTween value callback that drives the time bar fill.
	/// </summary>
	private void animTimeBar(float timeValue) {
		barGameTimeSlider.sliderValue = timeValue;
	}
	
	/// <summary>
	/// Returns the first free label index and marks it busy, or -1 when all are busy.
	/// </summary>
	private int GetAvailableScoreText(bool bonus) {
		if (bonus) {
			for (int i = 0; i < amountScoretextBonusObjects; i++) {
				if (scoretextBonusIndexes[i]) {
					scoretextBonusIndexes[i] = false;
					return i;
				}
			}
		} else {
			for (int i = 0; i < amountScoretextObjects; i++) {
				if (scoretextIndexes[i]) {
					scoretextIndexes[i] = false;
					return i;
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Tween callback: hides the label, resets its text and colour and frees the slot.
	/// </summary>
	private void animScoreTextDone(int index) {
		UILabel scoretextObject = scoretextObjects[index].transform.Find ("Label").GetComponent<UILabel> ();
		scoretextObject.text = string.Empty;
		scoretextObject.color = GlobalVars.COLOR_FULL;
		NGUITools.SetActive(scoretextObjects[index], false);
		scoretextIndexes[index] = true;
	}
	
	private void animScoreTextBonusDone(int index) {
		UILabel scoretextObject = scoretextBonusObjects[index].transform.Find ("Label").GetComponent<UILabel> ();
		scoretextObject.text = string.Empty;
		NGUITools.SetActive(scoretextBonusObjects[index], false);
		scoretextBonusIndexes[index] = true;
	}
	
	/// <summary>
	/// Detaches the gem icon and deactivates it, which returns it to the spawn pool.
	/// </summary>
	private void animGemTextDone(GameObject gem) {
		gem.transform.parent = null;
		gem.SetActive(false);
	}
	
	/// <summary>
	/// Waits for the icon flight, animates the gem label from the old to the new total, then adds
	/// the gems to amountBonusGems, which SaveData pays out and which the gem cap checks.
	/// </summary>
	IEnumerator addCollectedGems(int gemAmount) {
		yield return new WaitForSeconds (timeGemFly);
		AudioController.Play("coins");
		StartCoroutine(_scriptShopItemManager.gemCounterAnimator(amountBonusGems, amountBonusGems + gemAmount, ingameGemLabel));
		amountBonusGems += gemAmount;
	}
	
	/// <summary>
	/// One particle object per cell, parented to the effect group at the cell's position.
	/// </summary>
	GameObject createTileParticle(Vector3 position) {
        GameObject emptyTile = Instantiate(effectTileParticle) as GameObject;
        emptyTile.transform.parent = effectTileParticleGroup.transform;
        emptyTile.transform.localPosition = position;

        return emptyTile;
	}
	
	/// <summary>
	/// Plays the bomb effect and holds back the collapse for 0.25 s.
	/// </summary>
	void createBombFX(int posX, int posY) {
		specialFxDone = false;

		GameObject fxBombCFX = CFX_SpawnSystem.GetNextObject (fxBomb, false);
		fxBombCFX.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
		fxBombCFX.SetActive(true);
		
		StartCoroutine (waitForSpecialFX (0.25f));
	}
	
	/// <summary>
	/// Four beams along the diagonals for a star tile; the collapse waits 0.25 s.
	/// </summary>
	void createCrossFX(int posX, int posY) {
		specialFxDone = false;

		GameObject fxShapeUp = CFX_SpawnSystem.GetNextObject (fxSpecialShapeTurquise, false);
		GameObject fxShapeDown = CFX_SpawnSystem.GetNextObject (fxSpecialShapeTurquise, false);
		GameObject fxShapeLeft = CFX_SpawnSystem.GetNextObject (fxSpecialShapeTurquise, false);
		GameObject fxShapeRight = CFX_SpawnSystem.GetNextObject (fxSpecialShapeTurquise, false);
		
		fxShapeUp.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
		Quaternion fxShapeUpRotation = Quaternion.identity;
		fxShapeUpRotation.eulerAngles = new Vector3(45.0f, 90.0f, 0.0f);
		fxShapeUp.transform.localRotation = fxShapeUpRotation;
		
		fxShapeDown.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
		Quaternion fxShapeDownRotation = Quaternion.identity;
		fxShapeDownRotation.eulerAngles = new Vector3(135.0f, 90.0f, 0.0f);
		fxShapeDown.transform.rotation = fxShapeDownRotation;
		
		fxShapeLeft.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
		Quaternion fxShapeLeftRotation = Quaternion.identity;
		fxShapeLeftRotation.eulerAngles = new Vector3(225.0f, 90.0f, 0.0f);
		fxShapeLeft.transform.rotation = fxShapeLeftRotation;
		
		fxShapeRight.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
		Quaternion fxShapeRightRotation = Quaternion.identity;
		fxShapeRightRotation.eulerAngles = new Vector3(315.0f, 90.0f, 0.0f);
		fxShapeRight.transform.rotation = fxShapeRightRotation;
		
		fxShapeUp.SetActive(true);
		fxShapeDown.SetActive(true);
		fxShapeLeft.SetActive(true);
		fxShapeRight.SetActive(true);

		AudioController.Play("bonusWoosh");
		StartCoroutine (waitForSpecialFX (0.25f));
	}
	
	/// <summary>
	/// Reopens the collapse after the effect and runs it.
	/// </summary>
	IEnumerator waitForSpecialFX(float _time) {
		yield return new WaitForSeconds (_time);
		specialFxDone = true;
		deleteAndCreateBlocks ();
	}
	
	/// <summary>
	/// Plays a beam in each requested direction from the cell and marks every tile from the cell to
	/// that board edge for removal; the colour follows the tile value, 61 giving pink.
	/// </summary>
	void createSpecialFX(int posX, int posY, int tileValue, bool up = false, bool down = false, bool left = false, bool right = false) {
		specialFxDone = false;

		GameObject specialFX = null;
		
		switch (tileValue) {
		case 1:
			specialFX = fxSpecialShapeYellow;
			break;
		case 2:
			specialFX = fxSpecialShapeRed;
			break;
		case 3:
			specialFX = fxSpecialShapeGrey;
			break;
		case 4:
			specialFX = fxSpecialShapeOrange;
			break;
		case 5:
			specialFX = fxSpecialShapeBlue;
			break;
		case 6:
			specialFX = fxSpecialShapePurple;
			break;
		case 7:
			specialFX = fxSpecialShapeGreen;
			break;
		case 61:
			specialFX = fxSpecialShapePink;
			break;
		}
		
		if (up) {
			GameObject fxSpecialShapeCFX = CFX_SpawnSystem.GetNextObject (specialFX, true);
			fxSpecialShapeCFX.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
			Quaternion fxSpecialShapeRotation = Quaternion.identity;
			fxSpecialShapeRotation.eulerAngles = new Vector3(90.0f, 90.0f, 0.0f);
			fxSpecialShapeCFX.transform.localRotation = fxSpecialShapeRotation;
			
			for (int i = posY; i >= 0; i--) {
				deleteTiles[posX, i] = tileValues[posX, i];
				tiles[posX, i].GetComponent<Tile>().deleteTile();
			}
		}
		if (down) {
			GameObject fxSpecialShapeCFX = CFX_SpawnSystem.GetNextObject (specialFX, true);
			fxSpecialShapeCFX.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
			Quaternion fxSpecialShapeRotation = Quaternion.identity;
			fxSpecialShapeRotation.eulerAngles = new Vector3(270.0f, 90.0f, 0.0f);
			fxSpecialShapeCFX.transform.localRotation = fxSpecialShapeRotation;
			
			for (int i = posY; i < tilesY; i++) {
				deleteTiles[posX, i] = tileValues[posX, i];
				tiles[posX, i].GetComponent<Tile>().deleteTile();
			}
		}
		if (left) {
			GameObject fxSpecialShapeCFX = CFX_SpawnSystem.GetNextObject (specialFX, true);
			fxSpecialShapeCFX.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
			Quaternion fxSpecialShapeRotation = Quaternion.identity;
			fxSpecialShapeRotation.eulerAngles = new Vector3(0.0f, 90.0f, 0.0f);
			fxSpecialShapeCFX.transform.localRotation = fxSpecialShapeRotation;
			
			for (int i = posX; i >= 0; i--) {
				deleteTiles[i, posY] = tileValues[i, posY];
				tiles[i, posY].GetComponent<Tile>().deleteTile();
			}
		}
		if (right) {
			GameObject fxSpecialShapeCFX = CFX_SpawnSystem.GetNextObject (specialFX, true);
			fxSpecialShapeCFX.transform.localPosition = new Vector3(gridPositions[posX, posY].x, gridPositions[posX, posY].y, 115.0f);
			Quaternion fxSpecialShapeRotation = Quaternion.identity;
			fxSpecialShapeRotation.eulerAngles = new Vector3(180.0f, 90.0f, 0.0f);
			fxSpecialShapeCFX.transform.localRotation = fxSpecialShapeRotation;
			
			for (int i = posX; i < tilesX; i++) {
				deleteTiles[i, posY] = tileValues[i, posY];
				tiles[i, posY].GetComponent<Tile>().deleteTile();
			}
		}

		AudioController.Play("bonusWoosh");
		StartCoroutine (waitForSpecialFX (0.25f));
	}

	/// <summary>
	/// Sets the label and multiplier after a short delay.
	/// </summary>
	IEnumerator animateMultiplierChange(int newMultiplier) {
		yield return new WaitForSeconds (0.1f);
		labelGameMultiplier.text = "x" + newMultiplier;
		scoreMultiplier = newMultiplier;
	}
	
	/// <summary>
	/// Plays the cell's particle effect.
	/// </summary>
	void showTileParticles(int posX, int posY) {
		tileParticles[posX, posY].GetComponent<ParticleSystem>().Play();
	}
	
	/// <summary>
	/// Shows a banner for the animation's length; a message arriving while one is showing is
	/// dropped, not queued.
	/// </summary>
	IEnumerator showNotification (string message) {
		if (!notificationActive) {
			notificationActive = true;
			labelNotification.transform.Find ("Label").GetComponent<UILabel> ().text = message;
			AudioController.Play("swoosh");
			ActiveAnimation.Play (labelNotification.animation, "animGameNotification", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
			yield return new WaitForSeconds (labelNotification.animation.clip.length);
			notificationActive = false;
		}
	}

	/// <summary>
	/// Recomputes the multiplier, e.g. level 2 plus boost 3 plus magician 0 gives x5. The label
	/// flashes green when it did not drop and red when it did.
	/// </summary>
	public void updateScoreMultiplier() {
		int newMultiplier = _scriptLevelManager.generalMultiplier + boostMultiplier + magicianMultiplier;
		
		labelGameMultiplier.text = "x" + newMultiplier;
		if (newMultiplier >= scoreMultiplier) {
			labelGameMultiplierGO.GetComponent<TweenColor>().from = new  Color(1.0f, 1.0f, 1.0f, 1.0f);
			labelGameMultiplierGO.GetComponent<TweenColor>().to = new  Color(0.0f, 1.0f, 0.0f, 1.0f);
		} else {
			labelGameMultiplierGO.GetComponent<TweenColor>().from = new  Color(1.0f, 1.0f, 1.0f, 1.0f);
			labelGameMultiplierGO.GetComponent<TweenColor>().to = new  Color(1.0f, 0.0f, 0.0f, 1.0f);
		}
		labelGameMultiplierGO.GetComponent<TweenColor>().enabled = true;
		labelGameMultiplierGO.GetComponent<TweenColor>().Play(true);
		
		labelGameMultiplierGO.GetComponent<TweenScale>().enabled = true;
		labelGameMultiplierGO.GetComponent<TweenScale>().Play(true);

		scoreMultiplier = newMultiplier;
	}
	
	/// <summary>
	/// Tween callbacks ping-pong the multiplier label: forward, back, then restore its colour and
	/// size.
	/// </summary>
	private void scoremultiplierColorChanged() {
		labelGameMultiplierGO.GetComponent<TweenColor> ().callWhenFinished = "scoremultiplierColorChangedBack";
		labelGameMultiplierGO.GetComponent<TweenColor> ().enabled = true;
		labelGameMultiplierGO.GetComponent<TweenColor> ().Play(false);
		
		labelGameMultiplierGO.GetComponent<TweenScale>().enabled = true;
		labelGameMultiplierGO.GetComponent<TweenScale>().Play(false);
	}
	
	private void scoremultiplierColorChangedBack() {
		labelGameMultiplier.color = GlobalVars.COLOR_FULL;
		labelGameMultiplierGO.GetComponent<TweenColor> ().callWhenFinished = "scoremultiplierColorChanged";
		labelGameMultiplierGO.GetComponent<TweenColor> ().enabled = false;
		
		labelGameMultiplierGO.GetComponent<TweenScale>().enabled = false;
		labelGameMultiplier.MakePixelPerfect ();
	}
	
	/// <summary>
	/// True when all values equal the first, and also for a null or empty list.
	/// </summary>
	public bool AllEqual<T>(params T[] values) {
		if (values == null || values.Length == 0) {
			return true;
		}
		return values.All(v => v.Equals(values[0]));
	}
	
	/// <summary>
	/// Weighted pick: a random point in [0, total) walks the weights until it falls inside one; the
	/// last index covers rounding left over at the end. Example: weights {0.5, 0.4, 0.1} with point
	/// 0.7 return 1.
	/// </summary>
	private int RandomNumber(float[] probabilityValues)
	{
		float total = 0;
		
		foreach (float val in probabilityValues) {
			total += val;
		}
		
		float randomPoint = Random.value * total;
		
		for (int i = 0; i < probabilityValues.Length; i++) {
			if (randomPoint < probabilityValues[i]) {
				return i;
			} else {
				randomPoint -= probabilityValues[i];
			}
		}
		return probabilityValues.Length - 1;
	}

	/// <summary>
	/// Runs the suggestion timer alone during tutorial free play.
	/// </summary>
	public void StartTutorialFreePlay() {
		timeUntilSuggest = waitUntilSuggestTile;

		InvokeRepeating("TutorialCountdown", 1, 1);
	}
	
	public void StopTutorialFreePlay() {
		CancelInvoke("TutorialCountdown");

		timeUntilSuggest = waitUntilSuggestTile;
	}

	/// <summary>
	/// Cells for tutorial highlights; cases 1 to 6 are the cells fullDrag accepts for tutorial
	/// steps 1, 2, 3, 5, 6 and 8.
	/// </summary>
	public GameObject getTutorialHighlightableTile(int tutorial) {
		GameObject tileObject = null;
		switch (tutorial) {
		case 1:
			tileObject = tiles[4, 3];
			break;
		case 2:
			tileObject = tiles[6, 2];
			break;
		case 3:
			tileObject = tiles[3, 5];
			break;
		case 4:
			tileObject = tiles[5, 4];
			break;
		case 5:
			tileObject = tiles[3, 1];
			break;
		case 6:
			tileObject = tiles[6, 4];
			break;
		case 11:
			tileObject = tiles[5, 3];
			break;
		case 12:
			tileObject = tiles[3, 3];
			break;
		case 13:
			tileObject = tiles[4, 4];
			break;
		case 14:
			tileObject = tiles[6, 4];
			break;
		case 15:
			tileObject = tiles[6, 3];
			break;
		case 16:
			tileObject = tiles[6, 2];
			break;
		}

		return tileObject;
	}

	/// <summary>
	/// Ends bomb mode early for the tutorial, restoring the music and hiding its icon.
	/// </summary>
	public void deactivateTutorialBombMode() {
		if (AudioController.IsPlaying("special-active")) {
			AudioController.Stop("special-active");
		}
		if (AudioController.IsPlaying("singleplayer")) {
			AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
		}
		deactivateSpecialMode(1);
		specialBombModeActive = false;
	}
	
	/// <summary>
	/// Highlights one tile of the first horizontally adjacent equal pair, or else of the first
	/// vertical pair, then restarts the wait.
	/// </summary>
	void suggestMove() {
		suggestedTileX = -1;
		suggestedTileY = -1;

		bool found = false;

		for (int i = 0; i < tilesY; i++) {
			for (int j = 0; j < tilesX; j++) {
				if (deleteTiles[j, i] == 0 && j < (tilesX - 1) && tileValues[j, i] == tileValues[j + 1, i]) {
					suggestedTileX = j;
					suggestedTileY = i;
					// A tile in the first column or row cannot be dragged along that axis, so its
					// partner is highlighted instead; dragging one tile of a pair away from the
					// other completes a three.
					if (j == 0) {
						suggestedTileX = suggestedTileX + 1;
					}
					found = true;
					break;
				}

				if (found) {
					break;
				}
			}

			if (found) {
				break;
			}
		}

		if (!found) {
			for (int i = 0; i < tilesX; i++) {
				for (int j = 0; j < tilesY; j++) {
					if (deleteTiles[i, j] == 0 && j < (tilesY - 1) && tileValues[i, j] == tileValues[i, j + 1]) {
						suggestedTileX = i;
						suggestedTileY = j;
						if (j == 0) {
							suggestedTileY = suggestedTileY + 1;
						}
						found = true;
						break;
					}
					
					if (found) {
						break;
					}
				}
				
				if (found) {
					break;
				}
			}
		}

		// The highlight plays once per suggestion.
		tiles[suggestedTileX, suggestedTileY].animation.clip.wrapMode = WrapMode.Once;
		tiles[suggestedTileX, suggestedTileY].animation.Play("TileHighlight");
		timeUntilSuggest = waitUntilSuggestTile;
	}
	
	/// <summary>
	/// Stops a running highlight, restores the tile's scale and restarts the idle wait.
	/// </summary>
	void StopTileSuggestion() {
		if (suggestedTileX > -1 && suggestedTileY > -1) {
			tiles[suggestedTileX, suggestedTileY].animation.Stop();
			tiles[suggestedTileX, suggestedTileY].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			suggestedTileX = -1;
			suggestedTileY = -1;
		}

		timeUntilSuggest = waitUntilSuggestTile;
	}
}
