/*
 * Runs a local split-screen match for two to four players on one device. It loads saved display
 * and sound settings, splits the screen into one camera viewport per player and takes the player,
 * round and duration choices from the menu. It then walks each match through character selection,
 * a timed round, scoring and the verdict. gameState is the shared switch that Update, EndTheGame,
 * StartGamePlay and the fade callbacks branch on: 0 menu, 8 after Play and during character
 * selection, 4 round starting, 1 in play, 2 paused, 3 round ending. A round ends when the
 * once-per-second Countdown reaches zero, waits for every MultiplayerPlayer to report allDone, and
 * checkRoundWinner then starts a new round, shows the winner, or gives tied players ten seconds of
 * extra time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// One component drives both screen layouts. The Player2_* fields belong to the two-player objects
/// and the Player4_* fields to the four-quadrant objects, which also serve a three-player game with
/// the fourth quarter covered. Player1_Score to Player4_Score, the round-win counters and the ready
/// flags are shared by both layouts, so seat n means Player2_n or Player4_n depending on players.
/// </summary>
public class GameAreaMultiPlayer : MonoBehaviour {
    // component scripts
    private AdScript _scriptAdScript;

    // game areas
    public GameObject playArea2Players;
    /// <summary>
    /// playClicked switches these areas so that one layout is active during a match: it enables the
    /// 2-player area, tile pool and HUD and disables the 4-player ones, or the reverse when players
    /// is 3 or 4.
    /// </summary>
    public GameObject playArea4Players;
    public GameObject tilepool2Players;
    public GameObject tilepool4Players;
    public GameObject PanelHud2Players;
    public GameObject PanelHud4Players;
    /// <summary>
    /// Set the first time updatePlayerInputValues copies the player positions. Nothing in this
    /// class clears it, so the offsets are captured once per scene load, just before the first
    /// round starts.
    /// </summary>
    private bool inputValuesUpdated = false;

    // players
    public GameObject Player2_1;
    /// <summary>
    /// MultiplayerPlayer components cached in Awake. Every per-seat action here, from initGameStart
    /// to deleteVisibleTiles, goes through these references, so each Player object needs that
    /// component; if it has none, the field stays null and later calls throw.
    /// </summary>
    private MultiplayerPlayer _scriptMultiplayerPlayer2_1;
    public GameObject Player2_2;
    private MultiplayerPlayer _scriptMultiplayerPlayer2_2;
    public GameObject Player4_1;
    private MultiplayerPlayer _scriptMultiplayerPlayer4_1;
    public GameObject Player4_2;
    private MultiplayerPlayer _scriptMultiplayerPlayer4_2;
    public GameObject Player4_3;
    private MultiplayerPlayer _scriptMultiplayerPlayer4_3;
    public GameObject Player4_4;
    private MultiplayerPlayer _scriptMultiplayerPlayer4_4;

    // character selection panels
    public GameObject PanelCharacterSelectionPlayer2_1;
    public GameObject PanelCharacterSelectionPlayer2_2;
    public GameObject PanelCharacterSelectionPlayer4_1;
    public GameObject PanelCharacterSelectionPlayer4_2;
    public GameObject PanelCharacterSelectionPlayer4_3;
    public GameObject PanelCharacterSelectionPlayer4_4;

    // game variables
    public int players = 2;
    /// <summary>
    /// The number of round wins a seat needs, not the number of rounds played: checkRoundWinner
    /// ends the match when a seat's win counter reaches it. The menu sets it to 1, 3 or 5, and
    /// Start selects 5.
    /// </summary>
    public int rounds = 5;
    /// <summary>
    /// Seconds left in the current round. Countdown lowers it by one per second, so it changes
    /// during play. originalPlaytime keeps the chosen value for restoring it each round, and extra
    /// time sets it to 10.
    /// </summary>
    public int playtime = 60;
    public bool bonusMarblesActive = true;
    /// <summary>
    /// Set to 1 by playClicked and incremented by startNewRound; extra time does not advance it.
    /// StartGamePlay compares it with the largest possible round number to show the final-round
    /// notice, and showWinner sets it back to 0.
    /// </summary>
    public int currentRound = 0;
    /// <summary>
    /// Snapshot of playtime taken in playClicked before any Countdown tick. It restores each
    /// round's length and is what gets added to previousGameLength per finished round.
    /// </summary>
    private int originalPlaytime;
    public float timeNotificationStay = 3f;
    /// <summary>
    /// showWinner compares previousGameLength with this threshold before asking the ad script at
    /// all. For example, a 2-player match won 5 to 0 with 60-second rounds adds 4 × 60 in
    /// startNewRound plus 60 in showWinner, 300 seconds in total, which passes it.
    /// </summary>
    private int timeBeforeAd = 180; // 3 minutes (60*3 = 180 seconds)
    /// <summary>
    /// Chooses the scene that blackTransitionFadeOutDone loads: true reloads the multiplayer scene,
    /// false goes to the main menu. Only restartYesClicked sets it, and it is cleared just before
    /// the reload.
    /// </summary>
    private bool restartScene = false;
    /// <summary>
    /// Seconds of play accumulated since the last ad decision, counted as originalPlaytime per
    /// finished round in startNewRound and in showWinner; extra time is not added. showWinner
    /// zeroes it once an ad is shown or the ad script declines.
    /// </summary>
    private int previousGameLength = 0;

    // scores
    public float Player1_Score = 0;
    /// <summary>
    /// Per-seat scores are kept as floats. increaseScore adds to them, and both increaseScore and
    /// checkRoundWinner compare them with strict greater-than, so equal top scores never produce a
    /// leader or a round winner. playClicked and the reset*PlayerGame methods zero them.
    /// </summary>
    public float Player2_Score = 0;
    public float Player3_Score = 0;
    public float Player4_Score = 0;
    /// <summary>
    /// The seat currently highlighted as leader, 0 for nobody or a shared top score. increaseScore
    /// restarts the leader effects only when this value changes, so repeated gains by the same
    /// leader do not reset its particles and tween on every call.
    /// </summary>
    private int currentLeader = 0;
    public int generalRecord = 1;
    /// <summary>
    /// Tint for the leading seat's score label and for a round winner's label; it is pure yellow.
    /// </summary>
    public Color colorLeader = new Color(1f,1f,0f,1f);
    /// <summary>
    /// Used directly as the x and y localScale of a round winner's score label in checkRoundWinner.
    /// MakePixelPerfect on the other labels returns them to their own size.
    /// </summary>
    private int sizeLabelLeader = 25;

    public UILabel Player2_1_Score_Label;
    public UILabel Player2_2_Score_Label;
    public UILabel Player4_1_Score_Label;
    public UILabel Player4_2_Score_Label;
    public UILabel Player4_3_Score_Label;
    public UILabel Player4_4_Score_Label;
    /// <summary>
    /// Scale tweens on the score labels, cached in Awake. increaseScore resets and enables the
    /// leader's tween, and every path that takes a seat out of the lead disables that seat's tween.
    /// </summary>
    private TweenScale Player2_1_Score_Label_Tween;
    private TweenScale Player2_2_Score_Label_Tween;
    private TweenScale Player4_1_Score_Label_Tween;
    private TweenScale Player4_2_Score_Label_Tween;
    private TweenScale Player4_3_Score_Label_Tween;
    private TweenScale Player4_4_Score_Label_Tween;

    /// <summary>
    /// Round wins per seat. They carry over between rounds and only playClicked clears them.
    /// checkRoundWinner increments the winner's counter and uses the counter minus one as the index
    /// into that seat's win sprites, so the second win lights sprite 1.
    /// </summary>
    public int Player1_RoundWins = 0;
    public int Player2_RoundWins = 0;
    public int Player3_RoundWins = 0;
    public int Player4_RoundWins = 0;

    /// <summary>
    /// Set by the player*_Ready handlers and cleared by reset2PlayerGame and reset4PlayerGame.
    /// checkIfAllPlayersReady reads only the first two flags with 2 players and the first three
    /// with 3.
    /// </summary>
    private bool player1Ready = false;
    private bool player2Ready = false;
    private bool player3Ready = false;
    private bool player4Ready = false;

    /// <summary>
    /// The phase values are written as plain numbers throughout this class: 0 menu, 8 after Play, 4
    /// round starting, 1 in play, 2 paused, 3 round ending.
    /// </summary>
    public int gameState = 0;
    public const int STATE_GAMEPLAY = (int)GameState.Running;
    public const int STATE_INTRO = (int)GameState.AboutToStart;
    public const int STATE_ENDLESS = (int)GameState.ExtraMoves;
    
    // pause panel
    public GameObject PanelPause;
    public GameObject btnPause;
    public GameObject popupExit;

    // winner panel
    public GameObject PanelWinner;
    public UILabel labelWinner;
    public ParticleSystem fxFireworks1;
    public ParticleSystem fxFireworks2;
    public ParticleSystem fxFireworks3;
    public ParticleSystem fxFireworks4;
    
    // game panel
    public UIButton buttonPlayers2;
    public UISlicedSprite spriteButtonPlayers2;
    public UIButton buttonPlayers3;
    public UISlicedSprite spriteButtonPlayers3;
    public UIButton buttonPlayers4;
    public UISlicedSprite spriteButtonPlayers4;
    public UIButton buttonRounds1;
    public UISlicedSprite spriteButtonRounds1;
    public UIButton buttonRounds3;
    public UISlicedSprite spriteButtonRounds3;
    public UIButton buttonRounds5;
    public UISlicedSprite spriteButtonRounds5;
    public UIButton buttonDuration30;
    public UISlicedSprite spriteButtonDuration30;
    public UIButton buttonDuration60;
    public UISlicedSprite spriteButtonDuration60;
    public UIButton buttonDuration90;
    public UISlicedSprite spriteButtonDuration90;
    /// <summary>
    /// Read only when Play is pressed. startNewRound's boards reuse bonusMarblesActive from that
    /// moment, so toggling the checkbox mid-match has no effect until the next playClicked.
    /// </summary>
    public UICheckbox checkboxBonusMarbles;

    // character selection
    public int     Player2_1_Character     = 0;
    /// <summary>
    /// Character chosen per seat, 1 to 4, set by the Player*_Character_* handlers; the initial 0
    /// means no pick has been made yet.
    /// </summary>
    public int     Player2_2_Character     = 0;
    public int     Player4_1_Character     = 0;
    public int     Player4_2_Character     = 0;
    public int     Player4_3_Character     = 0;
    public int     Player4_4_Character     = 0;

    /// <summary>
    /// Each seat has four character buttons, each with a checkmark and a fade overlay. The chosen
    /// button is disabled with its checkmark shown and its fade hidden; the others are enabled with
    /// the checkmark hidden and the fade shown.
    /// </summary>
    public UIButton buttonPlayer2_1_Character_1;
    public GameObject checkmarkPlayer2_1_Character_1;
    public GameObject fadePlayer2_1_Character_1;
    public UIButton buttonPlayer2_1_Character_2;
    public GameObject checkmarkPlayer2_1_Character_2;
    public GameObject fadePlayer2_1_Character_2;
    public UIButton buttonPlayer2_1_Character_3;
    public GameObject checkmarkPlayer2_1_Character_3;
    public GameObject fadePlayer2_1_Character_3;
    public UIButton buttonPlayer2_1_Character_4;
    public GameObject checkmarkPlayer2_1_Character_4;
    public GameObject fadePlayer2_1_Character_4;

    public UIButton buttonPlayer2_2_Character_1;
    public GameObject checkmarkPlayer2_2_Character_1;
    public GameObject fadePlayer2_2_Character_1;
    public UIButton buttonPlayer2_2_Character_2;
    public GameObject checkmarkPlayer2_2_Character_2;
    public GameObject fadePlayer2_2_Character_2;
    public UIButton buttonPlayer2_2_Character_3;
    public GameObject checkmarkPlayer2_2_Character_3;
    public GameObject fadePlayer2_2_Character_3;
    public UIButton buttonPlayer2_2_Character_4;
    public GameObject checkmarkPlayer2_2_Character_4;
    public GameObject fadePlayer2_2_Character_4;

    public UIButton buttonPlayer4_1_Character_1;
    public GameObject checkmarkPlayer4_1_Character_1;
    public GameObject fadePlayer4_1_Character_1;
    public UIButton buttonPlayer4_1_Character_2;
    public GameObject checkmarkPlayer4_1_Character_2;
    public GameObject fadePlayer4_1_Character_2;
    public UIButton buttonPlayer4_1_Character_3;
    public GameObject checkmarkPlayer4_1_Character_3;
    public GameObject fadePlayer4_1_Character_3;
    public UIButton buttonPlayer4_1_Character_4;
    public GameObject checkmarkPlayer4_1_Character_4;
    public GameObject fadePlayer4_1_Character_4;

    public UIButton buttonPlayer4_2_Character_1;
    public GameObject checkmarkPlayer4_2_Character_1;
    public GameObject fadePlayer4_2_Character_1;
    public UIButton buttonPlayer4_2_Character_2;
    public GameObject checkmarkPlayer4_2_Character_2;
    public GameObject fadePlayer4_2_Character_2;
    public UIButton buttonPlayer4_2_Character_3;
    public GameObject checkmarkPlayer4_2_Character_3;
    public GameObject fadePlayer4_2_Character_3;
    public UIButton buttonPlayer4_2_Character_4;
    public GameObject checkmarkPlayer4_2_Character_4;
    public GameObject fadePlayer4_2_Character_4;

    public UIButton buttonPlayer4_3_Character_1;
    public GameObject checkmarkPlayer4_3_Character_1;
    public GameObject fadePlayer4_3_Character_1;
    public UIButton buttonPlayer4_3_Character_2;
    public GameObject checkmarkPlayer4_3_Character_2;
    public GameObject fadePlayer4_3_Character_2;
    public UIButton buttonPlayer4_3_Character_3;
    public GameObject checkmarkPlayer4_3_Character_3;
    public GameObject fadePlayer4_3_Character_3;
    public UIButton buttonPlayer4_3_Character_4;
    public GameObject checkmarkPlayer4_3_Character_4;
    public GameObject fadePlayer4_3_Character_4;

    public UIButton buttonPlayer4_4_Character_1;
    public GameObject checkmarkPlayer4_4_Character_1;
    public GameObject fadePlayer4_4_Character_1;
    public UIButton buttonPlayer4_4_Character_2;
    public GameObject checkmarkPlayer4_4_Character_2;
    public GameObject fadePlayer4_4_Character_2;
    public UIButton buttonPlayer4_4_Character_3;
    public GameObject checkmarkPlayer4_4_Character_3;
    public GameObject fadePlayer4_4_Character_3;
    public UIButton buttonPlayer4_4_Character_4;
    public GameObject checkmarkPlayer4_4_Character_4;
    public GameObject fadePlayer4_4_Character_4;

    /// <summary>
    /// The per-seat backdrop that changeCharacter reskins. The tiled sprite gets the character's
    /// background color, and the other three get sprites named from the zero-based character index.
    /// </summary>
    public tk2dTiledSprite Player2_1_BackgroundColor;
    public tk2dSprite Player2_1_BackgroundEnvironment;
    public tk2dSprite Player2_1_BackgroundCharacter;
    public tk2dSprite Player2_1_BackgroundSidekick;

    public tk2dTiledSprite Player2_2_BackgroundColor;
    public tk2dSprite Player2_2_BackgroundEnvironment;
    public tk2dSprite Player2_2_BackgroundCharacter;
    public tk2dSprite Player2_2_BackgroundSidekick;

    public tk2dTiledSprite Player4_1_BackgroundColor;
    public tk2dSprite Player4_1_BackgroundEnvironment;
    public tk2dSprite Player4_1_BackgroundCharacter;
    public tk2dSprite Player4_1_BackgroundSidekick;

    public tk2dTiledSprite Player4_2_BackgroundColor;
    public tk2dSprite Player4_2_BackgroundEnvironment;
    public tk2dSprite Player4_2_BackgroundCharacter;
    public tk2dSprite Player4_2_BackgroundSidekick;

    public tk2dTiledSprite Player4_3_BackgroundColor;
    public tk2dSprite Player4_3_BackgroundEnvironment;
    public tk2dSprite Player4_3_BackgroundCharacter;
    public tk2dSprite Player4_3_BackgroundSidekick;

    public tk2dTiledSprite Player4_4_BackgroundColor;
    public tk2dSprite Player4_4_BackgroundEnvironment;
    public tk2dSprite Player4_4_BackgroundCharacter;
    public tk2dSprite Player4_4_BackgroundSidekick;

    // game
    public GameObject Player2_1_labelCountdown;
    /// <summary>
    /// Per-seat center text and the object whose 'animCountdown' animation shows it. Each play
    /// enables the object and disables it when the clip ends, so every message (round, Get Ready,
    /// Play, Time Up, Extra time) is a one-shot flash.
    /// </summary>
    public UILabel Player2_1_textCountdown;
    public GameObject Player2_2_labelCountdown;
    public UILabel Player2_2_textCountdown;
    public GameObject Player4_1_labelCountdown;
    public UILabel Player4_1_textCountdown;
    public GameObject Player4_2_labelCountdown;
    public UILabel Player4_2_textCountdown;
    public GameObject Player4_3_labelCountdown;
    public UILabel Player4_3_textCountdown;
    public GameObject Player4_4_labelCountdown;
    public UILabel Player4_4_textCountdown;

    // 2 Players game
    public GameObject Player2_1_GroupWinSprites;
    /// <summary>
    /// Win markers for one seat. playClicked touches indices 0 to 4, so each array needs at least
    /// five entries. They are used only when rounds is 3 or more; with a single win needed, the
    /// whole group is hidden.
    /// </summary>
    public UISprite[] Player2_1_WinSprites;
    public GameObject Player2_2_GroupWinSprites;
    public UISprite[] Player2_2_WinSprites;
    /// <summary>
    /// Starshine plays over the marker a seat has just earned in checkRoundWinner; the Leader
    /// objects follow currentLeader in increaseScore.
    /// </summary>
    public GameObject Player2_1_FX_Starshine;
    public GameObject Player2_2_FX_Starshine;
    public GameObject Player2_1_FX_Leader;
    public GameObject Player2_2_FX_Leader;
    
    // 4 Players game
    public GameObject Player4_1_GroupWinSprites;
    public UISprite[] Player4_1_WinSprites;
    public GameObject Player4_2_GroupWinSprites;
    public UISprite[] Player4_2_WinSprites;
    public GameObject Player4_3_GroupWinSprites;
    public UISprite[] Player4_3_WinSprites;
    public GameObject Player4_4_GroupWinSprites;
    public UISprite[] Player4_4_WinSprites;
    public GameObject Player4_1_FX_Starshine;
    public GameObject Player4_2_FX_Starshine;
    public GameObject Player4_3_FX_Starshine;
    public GameObject Player4_4_FX_Starshine;
    public GameObject Player4_1_FX_Leader;
    public GameObject Player4_2_FX_Leader;
    public GameObject Player4_3_FX_Leader;
    public GameObject Player4_4_FX_Leader;

    // cameras
    public Camera MainCamera_Players2;
    /// <summary>
    /// adjustCameras reconfigures these. The main camera covers the full screen, and each seat
    /// camera renders into its own half of it in the 2-player layout.
    /// </summary>
    public Camera Player2_1_Camera;
    public Camera Player2_2_Camera;
    
    /// <summary>
    /// The quadrant counterparts: seat cameras 1 to 4 take bottom-left, bottom-right, top-right and
    /// top-left quarters in adjustCameras.
    /// </summary>
    public Camera MainCamera_Players4;
    public Camera Player4_1_Camera;
    public Camera Player4_2_Camera;
    public Camera Player4_3_Camera;
    public Camera Player4_4_Camera;
    /// <summary>
    /// Cover and scenery of the fourth quadrant. playClicked switches them for a 3-player match so
    /// that quarter is blacked out, and showWinner restores them afterwards.
    /// </summary>
    public GameObject Player4_4_Black;
    public GameObject Player4_4_Grid;
    public GameObject Player4_4_BgCharacter;
    public GameObject Player4_4_BgSidekick;
    
    // tile probabilities
    private float[] tileProbabilities = { 0.98f, 0.01f, 0.01f };

    // tile array
    public int[,] tileValues;
    /// <summary>
    /// Count of bonus tiles (values 20 and 30) on the current board. initTiles zeroes it and
    /// GetRandomTile counts against maxBonusTiles. tileValues above holds the 8x8 board indexed [x,
    /// y], and tileProbabilities the weights for a normal tile, a 20 and a 30.
    /// </summary>
    private int currentBonusTiles = 0;

    // game time bar
    public GameObject barGameTime;
    /// <summary>
    /// The time bar. Its slider value runs from 1 to 0 over a round through animTimeBar, and its
    /// foreground switches to the 'barTimeRed' sprite with a color tween for the last 10 seconds.
    /// </summary>
    public UISlider barGameTimeSlider;
    public GameObject barGameTimeForeground;

    // menus
    public bool animatingMenus;
    /// <summary>
    /// Where animateWindowFadeOut puts the menu panel after it has slid out, so that the menu
    /// animation in showWinner starts from a known position.
    /// </summary>
    private Vector3 PanelMenuPos = new Vector3(384f, 0f, -1f);
    public GameObject PanelMenu;

    // black transition
    public GameObject PanelBlackTransition;
    /// <summary>
    /// Full-screen black cover, faded away when the scene opens and faded in before any scene
    /// change.
    /// </summary>
    public GameObject blackTransition;

    // black windows
    public GameObject PanelBlackWindows;
    /// <summary>
    /// Dimming layer behind the pause panel and the menu transition. Its fade-out completion drives
    /// either unPause or the character selection panels.
    /// </summary>
    public GameObject blackWindows;

    // black popup
    public GameObject PanelBlackPopup;
    /// <summary>
    /// Separate dimming layer behind the exit and restart confirmation popup, so it can fade
    /// independently of the pause dim.
    /// </summary>
    public GameObject blackPopup;

    // sound volumes
    public float soundVolumeFX_Full = 1.0f;
    public float soundVolumeMusic_Full = 1.0f;
    /// <summary>
    /// Half of the saved music volume, computed in Awake.
    /// </summary>
    public float soundVolumeMusic_Half = 0.5f;
    
    // font references
    public GameObject UIRootObject;
    public UIAtlas RefUIAtlas1;
    /// <summary>
    /// UIAtlas components on the referenced atlas objects. Awake points their replacement at the
    /// resources for the saved prefix, and the three fonts are redirected the same way.
    /// </summary>
    private UIAtlas uiAtlas1;
    public UIAtlas RefFontAtlas1;
    private UIAtlas fontAtlas1;
    public UIFont RefHoboSize2;
    public UIFont RefSignikaSize1;
    public UIFont RefSignikaSize2;
    
    /// <summary>
    /// Set on an Escape press and cleared by the handler that press calls, so one press runs one
    /// handler. In phases with no Escape action, Update clears it at once.
    /// </summary>
    private bool backClicked = false;
    /// <summary>
    /// True from the moment the exit or restart popup opens until ClosePopupExit runs after the
    /// popup's dim layer fades. Escape while paused closes the popup if this is set, and resumes
    /// otherwise.
    /// </summary>
    private bool popupExitOpened = false;

    /// <summary>
    /// Upper limit on bonus tiles per board. Once it is reached, GetRandomTile turns further bonus
    /// draws into a normal tile from 1 to 7.
    /// </summary>
    private int maxBonusTiles = 5;

    /// <summary>
    /// Runs before Start. It caches components, then applies saved settings from ES2 storage, using
    /// a default for each key that is absent. It also swaps NGUI atlases and fonts for the set
    /// matching the saved prefix; with the default prefix 'HD', the UI atlas comes from
    /// 'UI/HD/UIAtlas-HD'. If Resources.Load finds nothing at such a path, the cast yields null and
    /// the GetComponent on it throws.
    /// </summary>
    public void Awake() {
        _scriptAdScript = this.transform.GetComponent<AdScript>();

        _scriptMultiplayerPlayer2_1 = Player2_1.GetComponent<MultiplayerPlayer>();
        _scriptMultiplayerPlayer2_2 = Player2_2.GetComponent<MultiplayerPlayer>();

        _scriptMultiplayerPlayer4_1 = Player4_1.GetComponent<MultiplayerPlayer>();
        _scriptMultiplayerPlayer4_2 = Player4_2.GetComponent<MultiplayerPlayer>();
        _scriptMultiplayerPlayer4_3 = Player4_3.GetComponent<MultiplayerPlayer>();
        _scriptMultiplayerPlayer4_4 = Player4_4.GetComponent<MultiplayerPlayer>();

        Player2_1_Score_Label_Tween = Player2_1_Score_Label.GetComponent<TweenScale>();
        Player2_2_Score_Label_Tween = Player2_2_Score_Label.GetComponent<TweenScale>();

        Player4_1_Score_Label_Tween = Player4_1_Score_Label.GetComponent<TweenScale>();
        Player4_2_Score_Label_Tween = Player4_2_Score_Label.GetComponent<TweenScale>();
        Player4_3_Score_Label_Tween = Player4_3_Score_Label.GetComponent<TweenScale>();
        Player4_4_Score_Label_Tween = Player4_4_Score_Label.GetComponent<TweenScale>();

        // The prefix names both the folder and the asset suffix. It starts as 'HD' and is replaced
        // by the saved value when the key exists.
        string generalUIPrefix = "HD";
        if (ES2.Exists("generalUIPrefix")) {
            generalUIPrefix = ES2.Load<string>("generalUIPrefix");
        } else {
            generalUIPrefix = "HD";
        }

        // UIRoot manual height defaults to 512 unless a saved value exists.
        int generalMultiplayerManualHeight = 512;
        if (ES2.Exists("generalMultiplayerManualHeight")) {
            generalMultiplayerManualHeight = ES2.Load<int>("generalMultiplayerManualHeight");
        }
        UIRootObject.GetComponent<UIRoot>().manualHeight = generalMultiplayerManualHeight;

        // Saved volumes go to the AudioController categories, with UI sounds sharing the effects
        // volume; a key that is absent gives full volume.
        soundVolumeFX_Full = ES2.Exists("generalVolumeFX") ? ES2.Load<float>("generalVolumeFX") : 1.0f;
        soundVolumeMusic_Full = ES2.Exists("generalVolumeMusic") ? ES2.Load<float>("generalVolumeMusic") : 1.0f;
        soundVolumeMusic_Half = soundVolumeMusic_Full * 0.5f;
        AudioController.SetCategoryVolume("Music", soundVolumeMusic_Full);
        AudioController.SetCategoryVolume("FX", soundVolumeFX_Full);
        AudioController.SetCategoryVolume("UI", soundVolumeFX_Full);

        uiAtlas1 = RefUIAtlas1.GetComponent<UIAtlas>();
        fontAtlas1 = RefFontAtlas1.GetComponent<UIAtlas>();
        UnityEngine.Object obj1;

        obj1 = Resources.Load("UI/"+generalUIPrefix+"/UIAtlas-"+generalUIPrefix, typeof(GameObject));
        GameObject objectReference = obj1 as GameObject;
        uiAtlas1.replacement = objectReference.GetComponent<UIAtlas>();

        obj1 = Resources.Load("UI/"+generalUIPrefix+"/FontAtlas1-"+generalUIPrefix, typeof(GameObject));
        GameObject objectReference2 = obj1 as GameObject;
        fontAtlas1.replacement = objectReference2.GetComponent<UIAtlas>();

        obj1 = Resources.Load("UI/"+generalUIPrefix+"/HoboSize2-"+generalUIPrefix, typeof(GameObject));
        GameObject objectReference5 = obj1 as GameObject;
        RefHoboSize2.replacement = objectReference5.GetComponent<UIFont>();
        
        obj1 = Resources.Load("UI/"+generalUIPrefix+"/SignikaSize1-"+generalUIPrefix, typeof(GameObject));
        GameObject objectReference6 = obj1 as GameObject;
        RefSignikaSize1.replacement = objectReference6.GetComponent<UIFont>();

        obj1 = Resources.Load("UI/"+generalUIPrefix+"/SignikaSize2-"+generalUIPrefix, typeof(GameObject));
        GameObject objectReference7 = obj1 as GameObject;
        RefSignikaSize2.replacement = objectReference7.GetComponent<UIFont>();

        // After the atlases and fonts are swapped, every widget under the root is told to make
        // itself pixel-perfect, and assets no longer referenced are unloaded.
        UIRoot.Broadcast("MakePixelPerfect");
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Called once from Start. It splits the screen using half sizes computed by integer division,
    /// so a 1025x768 screen gives 512 and 384. Seat cameras and backgrounds are moved relative to
    /// their current positions, so a second call would add the offsets again. World offsets are the
    /// pixel offsets divided by the saved zoom.
    /// </summary>
    public void adjustCameras() {
        float generalMultiplayerZoom = 1.0f;
        if (ES2.Exists("generalMultiplayerZoom")) {
            generalMultiplayerZoom = ES2.Load<float>("generalMultiplayerZoom");
        } else {
            generalMultiplayerZoom = 1.0f;
        }
        int middleWidth = Mathf.RoundToInt((float)(Screen.width / 2));
        int middleHeight = Mathf.RoundToInt((float)(Screen.height / 2));

        // The main cameras take the real screen size as their native resolution, so their
        // coordinates match screen pixels.
        MainCamera_Players2.GetComponent<tk2dCamera>().nativeResolutionWidth = Screen.width;
        MainCamera_Players2.GetComponent<tk2dCamera>().nativeResolutionHeight = Screen.height;
        MainCamera_Players2.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        // The 2-player seats split the screen horizontally: seat 1 gets the bottom half from y 0,
        // and seat 2 the top half starting at the half height.
        Player2_1_Camera.GetComponent<tk2dCamera>().viewportRegion = new Vector4(
            0, 0,
            Screen.width, middleHeight
        );
        Player2_1_Camera.GetComponent<tk2dCamera>().ZoomFactor = generalMultiplayerZoom;
        Player2_1_Camera.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        Player2_2_Camera.GetComponent<tk2dCamera>().viewportRegion = new Vector4(
            0, middleHeight,
            Screen.width, middleHeight
        );
        Player2_2_Camera.GetComponent<tk2dCamera>().ZoomFactor = generalMultiplayerZoom;
        // The top-half camera is raised by the half height in world units, that is divided by the
        // zoom. With a height of 768 and zoom 2 it moves up 192, so it looks at a different area
        // of the world from the bottom camera.
        Player2_2_Camera.transform.localPosition = new Vector3(
            Player2_2_Camera.transform.localPosition.x, Player2_2_Camera.transform.localPosition.y + (middleHeight / generalMultiplayerZoom), Player2_2_Camera.transform.localPosition.z
        );
        Player2_2_Camera.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        // Environment backgrounds are placed at half height over zoom, with their x scaled by the
        // inverse zoom.
        Player2_1_BackgroundEnvironment.transform.localPosition = new Vector3(
            Player2_1_BackgroundEnvironment.transform.localPosition.x / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom, Player2_1_BackgroundEnvironment.transform.localPosition.z
        );
        Player2_2_BackgroundEnvironment.transform.localPosition = new Vector3(
            Player2_2_BackgroundEnvironment.transform.localPosition.x / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom, Player2_2_BackgroundEnvironment.transform.localPosition.z
        );

        // Each color backdrop is sized to the full width by the half height in world units;
        // 1024x768 at zoom 2 gives 512 by 192.
        Player2_1_BackgroundColor.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(Screen.width / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom);
        Player2_2_BackgroundColor.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(Screen.width / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom);

        MainCamera_Players4.GetComponent<tk2dCamera>().nativeResolutionWidth = Screen.width;
        MainCamera_Players4.GetComponent<tk2dCamera>().nativeResolutionHeight = Screen.height;
        MainCamera_Players4.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        // The quadrant layout: seat 1 bottom-left, seat 2 bottom-right, seat 3 top-right, seat 4
        // top-left, each half the screen wide and high.
        Player4_1_Camera.GetComponent<tk2dCamera>().viewportRegion = new Vector4(
            0, 0,
            middleWidth, middleHeight
        );
        Player4_1_Camera.GetComponent<tk2dCamera>().ZoomFactor = generalMultiplayerZoom;
        Player4_1_Camera.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        Player4_2_Camera.GetComponent<tk2dCamera>().viewportRegion = new Vector4(
            middleWidth, 0,
            middleWidth, middleHeight
        );
        Player4_2_Camera.GetComponent<tk2dCamera>().ZoomFactor = generalMultiplayerZoom;
        Player4_2_Camera.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        Player4_3_Camera.GetComponent<tk2dCamera>().viewportRegion = new Vector4(
            middleWidth, middleHeight,
            middleWidth, middleHeight
        );
        Player4_3_Camera.GetComponent<tk2dCamera>().ZoomFactor = generalMultiplayerZoom;
        // Camera 3 shifts right and up, and camera 4 left and up, by the half sizes over zoom;
        // cameras 1 and 2 keep their positions.
        Player4_3_Camera.transform.localPosition = new Vector3(
            Player4_3_Camera.transform.localPosition.x + (middleWidth / generalMultiplayerZoom), Player4_3_Camera.transform.localPosition.y + (middleHeight / generalMultiplayerZoom), Player4_3_Camera.transform.localPosition.z
        );
        Player4_3_Camera.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        Player4_4_Camera.GetComponent<tk2dCamera>().viewportRegion = new Vector4(
            0, middleHeight,
            middleWidth, middleHeight
        );
        Player4_4_Camera.GetComponent<tk2dCamera>().ZoomFactor = generalMultiplayerZoom;
        Player4_4_Camera.transform.localPosition = new Vector3(
            Player4_4_Camera.transform.localPosition.x - (middleWidth / generalMultiplayerZoom), Player4_4_Camera.transform.localPosition.y + (middleHeight / generalMultiplayerZoom), Player4_4_Camera.transform.localPosition.z
        );
        Player4_4_Camera.GetComponent<tk2dCamera>().UpdateCameraMatrix();

        Player4_1_BackgroundEnvironment.transform.localPosition = new Vector3(
            Player4_1_BackgroundEnvironment.transform.localPosition.x / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom, Player4_1_BackgroundEnvironment.transform.localPosition.z
        );
        Player4_2_BackgroundEnvironment.transform.localPosition = new Vector3(
            Player4_2_BackgroundEnvironment.transform.localPosition.x / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom, Player4_2_BackgroundEnvironment.transform.localPosition.z
        );
        Player4_3_BackgroundEnvironment.transform.localPosition = new Vector3(
            Player4_3_BackgroundEnvironment.transform.localPosition.x / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom, Player4_3_BackgroundEnvironment.transform.localPosition.z
        );
        Player4_4_BackgroundEnvironment.transform.localPosition = new Vector3(
            Player4_4_BackgroundEnvironment.transform.localPosition.x / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom, Player4_4_BackgroundEnvironment.transform.localPosition.z
        );

        // In the quadrant layout the color backdrops are also sized from the full screen width,
        // not the quarter width.
        Player4_1_BackgroundColor.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(Screen.width / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom);
        Player4_2_BackgroundColor.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(Screen.width / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom);
        Player4_3_BackgroundColor.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(Screen.width / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom);
        Player4_4_BackgroundColor.GetComponent<tk2dTiledSprite>().dimensions = new Vector2(Screen.width / generalMultiplayerZoom, middleHeight / generalMultiplayerZoom);
    }
    
    /// <summary>
    /// Copies each player object's world position, rounded up to whole units, into xDifference and
    /// yDifference on its MultiplayerPlayer; y = -3.2 becomes -3 and y = 2.1 becomes 3. The
    /// 2-player seats get only y. checkIfAllPlayersReady calls it right before a round starts, and
    /// the flag makes every call after the first do nothing.
    /// </summary>
    private void updatePlayerInputValues() {
        if (!inputValuesUpdated) {
            _scriptMultiplayerPlayer2_1.yDifference = Mathf.CeilToInt(Player2_1.transform.position.y);
            _scriptMultiplayerPlayer2_2.yDifference = Mathf.CeilToInt(Player2_2.transform.position.y);

            _scriptMultiplayerPlayer4_1.xDifference = Mathf.CeilToInt(Player4_1.transform.position.x);
            _scriptMultiplayerPlayer4_1.yDifference = Mathf.CeilToInt(Player4_1.transform.position.y);

            _scriptMultiplayerPlayer4_2.xDifference = Mathf.CeilToInt(Player4_2.transform.position.x);
            _scriptMultiplayerPlayer4_2.yDifference = Mathf.CeilToInt(Player4_2.transform.position.y);

            _scriptMultiplayerPlayer4_3.xDifference = Mathf.CeilToInt(Player4_3.transform.position.x);
            _scriptMultiplayerPlayer4_3.yDifference = Mathf.CeilToInt(Player4_3.transform.position.y);

            _scriptMultiplayerPlayer4_4.xDifference = Mathf.CeilToInt(Player4_4.transform.position.x);
            _scriptMultiplayerPlayer4_4.yDifference = Mathf.CeilToInt(Player4_4.transform.position.y);

            inputValuesUpdated = true;
        }
    }

    /// <summary>
    /// Maps Escape to the action for the current phase. While playing (1) it pauses. While paused
    /// (2) it closes the exit popup if one is open, and resumes otherwise. On the menu (0) or after
    /// Play (8) it goes home. In any other phase the press is dropped.
    /// </summary>
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (!backClicked) {
                backClicked = true;

                if (gameState == 1) {
                    pauseClicked();
                } else if (gameState == 2) {
                    if (popupExitOpened) {
                        exitNoClicked();
                    } else {
                        pauseResumeClicked();
                    }
                } else if ((gameState == 0) || (gameState == 8)){
                    homeClicked();
                } else {
                    backClicked = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets up the screen split and tells the ad script where it is. It picks the defaults of 2
    /// players, 5 wins and 60 seconds through the same handlers the buttons use, so the buttons
    /// show that selection. Then it fades the black cover away.
    /// </summary>
    public void Start() {
        adjustCameras();
        _scriptAdScript.setAdLocation("Multiplayer");

        Plugin.sendFlurry("Multiplayer_Start");

        players2Clicked();
        rounds5Clicked();
        duration60Clicked();
        
        blackTransitionFadeIn();
        
        gameState = 0;
    }

    /// <summary>
    /// Ignored while a menu animation runs. Otherwise it fades to black, and
    /// blackTransitionFadeOutDone loads the main menu because restartScene is false.
    /// </summary>
    public void homeClicked() {
        if (!animatingMenus) {
            animatingMenus = true;
            
            Plugin.sendFlurry("Multiplayer_Home");

            blackTransitionFadeOut();

            backClicked = false;
        }
    }
    
    /// <summary>
    /// Freezes the round. Audio is paused, tile suggestions stop for the seats in play, the pause
    /// button is disabled and Time.timeScale drops to 0; the bar tween was started with
    /// useEstimatedTime false, so it runs on scaled time. The dim layer and the pause panel then
    /// come in.
    /// </summary>
    public void pauseClicked() {
        AudioController.PauseAll();
        // The system sleep setting holds while paused; unPause sets NeverSleep again.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        if (players == 2) {
            _scriptMultiplayerPlayer2_1.StopTileSuggestion();
            _scriptMultiplayerPlayer2_2.StopTileSuggestion();
        } else if (players >= 3) {
            _scriptMultiplayerPlayer4_1.StopTileSuggestion();
            _scriptMultiplayerPlayer4_2.StopTileSuggestion();
            _scriptMultiplayerPlayer4_3.StopTileSuggestion();

            if (players == 4) {
                _scriptMultiplayerPlayer4_4.StopTileSuggestion();
            }
        }
        
        btnPause.GetComponent<UIButton>().isEnabled = false;
        
        Time.timeScale = 0;

        gameState = 2;

        blackWindowsFadeIn("pauseFaded");
        NGUITools.SetActive(PanelPause, true);
        ActiveAnimation.Play(PanelPause.animation, "animBottomToCenterPause", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
        Plugin.sendFlurry("Multiplayer_Pause");

        backClicked = false;
    }
    
    /// <summary>
    /// Resuming is split in two steps. Here the panel animation reverses and the dim layer fades
    /// out. When that fade ends, blackWindowsFadeOutDone sees gameState 2 and calls unPause. Audio
    /// resumes at once, before the fade finishes.
    /// </summary>
    public void pauseResumeClicked() {
        AudioController.UnpauseAll();

        ActiveAnimation.Play(PanelPause.animation, "animBottomToCenterPause", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
        blackWindowsFadeOut();

        backClicked = false;
    }
    
    /// <summary>
    /// Final step of resuming: restores normal time and the NeverSleep screen setting, returns to
    /// gameState 1 and re-enables the pause button.
    /// </summary>
    public void unPause() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Time.timeScale = 1;
        gameState = 1;

        btnPause.GetComponent<UIButton>().isEnabled = true;
        
        Plugin.sendFlurry("Multiplayer_Resume");
    }
    
    /// <summary>
    /// One popup serves both exit and restart. Before it opens, the yes button's message target and
    /// the localized text key are rewritten, so this call makes yes run exitYesClicked, and
    /// pauseRestartClicked makes it run restartYesClicked. The pause panel is hidden while the
    /// popup shows.
    /// </summary>
    public void pauseMainmenuClicked() {
        NGUITools.SetActive(PanelPause, false);
        AudioController.Play("notice");
        popupExit.transform.Find("button-yes").GetComponent<UIButtonMessage>().functionName = "exitYesClicked";
        popupExit.transform.Find("txt-message").GetComponent<UILocalize>().key = "txtMessageExit";
        popupExit.transform.Find("txt-message").GetComponent<UILocalize>().Localize();

        blackPopupFadeIn("popupFaded");
        ActiveAnimation.Play(popupExit.animation, "animPopup", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);

        popupExitOpened = true;
    }
    
    public void pauseRestartClicked() {
        NGUITools.SetActive(PanelPause, false);
        AudioController.Play("notice");
        popupExit.transform.Find("button-yes").GetComponent<UIButtonMessage>().functionName = "restartYesClicked";
        popupExit.transform.Find("txt-message").GetComponent<UILocalize>().key = "txtMessageRestart";
        popupExit.transform.Find("txt-message").GetComponent<UILocalize>().Localize();

        blackPopupFadeIn("popupFaded");
        ActiveAnimation.Play(popupExit.animation, "animPopup", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);

        popupExitOpened = true;
    }
    
    /// <summary>
    /// Closes the popup and brings back the pause panel; the game stays paused. ClosePopupExit runs
    /// only when the popup dim has faded, so popupExitOpened stays true during that fade.
    /// </summary>
    public void exitNoClicked() {
        ActiveAnimation.Play(popupExit.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
        blackPopupFadeOut("ClosePopupExit");
        NGUITools.SetActive(PanelPause, true);
        backClicked = false;
    }
    
    /// <summary>
    /// Named as the fade-out callback by exitNoClicked. It hides the popup dim panel, marks it
    /// static and allows Escape to resume again.
    /// </summary>
    public void ClosePopupExit() {
        NGUITools.SetActive(PanelBlackPopup, false);
        PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
        popupExitOpened = false;
    }
    
    /// <summary>
    /// Restores normal time before fading out of the paused match; blackTransitionFadeOutDone then
    /// loads the main menu.
    /// </summary>
    public void exitYesClicked() {
        Time.timeScale = 1;

        blackTransitionFadeOut();

        Plugin.sendFlurry("Multiplayer_Pause_Exit");
    }
    
    /// <summary>
    /// Same as exit, except that restartScene makes blackTransitionFadeOutDone reload the
    /// multiplayer scene.
    /// </summary>
    public void restartYesClicked() {
        Time.timeScale = 1;
        restartScene = true;

        blackTransitionFadeOut();

        Plugin.sendFlurry("Multiplayer_Pause_Restart");
    }
    
    /// <summary>
    /// Called by each ready handler. The round starts only when every seat in use is ready; with 3
    /// players the fourth flag is not needed. The gameState 4 check keeps a second call from
    /// starting StartGamePlay twice, and 4 is also the value StartGamePlay itself requires.
    /// </summary>
    private void checkIfAllPlayersReady() {
        if ((players == 2 && player1Ready && player2Ready) ||
            (players == 3 && player1Ready && player2Ready && player3Ready) ||
            (players == 4 && player1Ready && player2Ready && player3Ready && player4Ready)) {

            if (gameState != 4) {
                updatePlayerInputValues();
                gameState = 4;

                StartCoroutine("StartGamePlay");
            }
        }
    }

    /// <summary>
    /// Round intro lasting about seven seconds: a 2-second pause, the round notice for 3 seconds,
    /// 'Get Ready!' for 2 seconds, then the boards start with 'Play!'. Countdown then ticks every
    /// second from 1 second on, and LeanTween drives animTimeBar from 1 to 0 over playtime seconds.
    /// It does nothing unless gameState is 4, which checkIfAllPlayersReady or startNewRound sets.
    /// </summary>
    private IEnumerator StartGamePlay() {
        if (gameState == 4) {
            Plugin.sendFlurry("Multiplayer_Game_Start");
            
            yield return new WaitForSeconds(2f);
            
            if (players == 2) {
                // Every round has exactly one winner, since ties go to extra time. With 2 seats
                // and n wins needed, the last possible round is therefore 2n - 1: round 5 for 3
                // wins, round 9 for 5 wins, and round 1 when one win ends the match.
                string tmp = Localization.Localize("Round") + " " + currentRound;
                if (rounds == 1 || (rounds == 3 && currentRound >= 5) || (rounds == 5 && currentRound >= 9)) {
                    tmp = Localization.Localize("Final round!");
                }
                StartCoroutine(_scriptMultiplayerPlayer2_1.showNotification(tmp));
                StartCoroutine(_scriptMultiplayerPlayer2_2.showNotification(tmp));
                yield return new WaitForSeconds(3f);

                AudioController.Play("countdown1");
                Player2_1_textCountdown.text = Player2_2_textCountdown.text = Localization.Localize("Get Ready!");
                ActiveAnimation.Play(Player2_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player2_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                yield return new WaitForSeconds(2f);

                // initGameStart runs before the 'Play!' flash and startTheGame after it, within
                // the same frame.
                _scriptMultiplayerPlayer2_1.initGameStart();
                _scriptMultiplayerPlayer2_2.initGameStart();

                AudioController.Play("countdown2");
                tmp = Localization.Localize("Play!");
                Player2_1_textCountdown.text = Player2_2_textCountdown.text = tmp;
                ActiveAnimation.Play(Player2_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player2_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                
                btnPause.GetComponent<UIButton>().isEnabled = true;

                _scriptMultiplayerPlayer2_1.startTheGame();
                _scriptMultiplayerPlayer2_2.startTheGame();
                AudioController.PlayMusic("multiplayer");
                // Countdown is driven by InvokeRepeating, and EndTheGame stops it with
                // CancelInvoke; starting it twice in one round would make the clock tick twice per
                // second.
                InvokeRepeating("Countdown",1f,1f);

                LeanTween.value(gameObject, "animTimeBar", 1f, 0f, playtime, new object[] { "useEstimatedTime", false });
            } else if (players >= 3) {
                string tmp = Localization.Localize("Round") + " " + currentRound;
                // The same bound for p seats and n wins is p(n - 1) + 1 rounds: 7 or 13 for 3
                // players and 9 or 17 for 4 players, with 3 or 5 wins needed.
                if (rounds == 1 || (players == 3 && rounds == 3 && currentRound >= 7) || (players == 3 && rounds == 5 && currentRound >= 13) || (players == 4 && rounds == 3 && currentRound >= 9) || (players == 4 && rounds == 5 && currentRound >= 17)) {
                    tmp = Localization.Localize("Final round!");
                }
                StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp));
                StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp));
                StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp));

                if (players == 4) {
                    StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp));
                }
                
                yield return new WaitForSeconds(3f);

                AudioController.Play("countdown1");
                // All four countdown labels get the text even in a 3-player match; only the fourth
                // animation is skipped.
                Player4_1_textCountdown.text = Player4_2_textCountdown.text = Player4_3_textCountdown.text = Player4_4_textCountdown.text = Localization.Localize("Get Ready!");
                ActiveAnimation.Play(Player4_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player4_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player4_3_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                if (players == 4) {
                    ActiveAnimation.Play(Player4_4_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                }
                yield return new WaitForSeconds(2f);

                _scriptMultiplayerPlayer4_1.initGameStart();
                _scriptMultiplayerPlayer4_2.initGameStart();
                _scriptMultiplayerPlayer4_3.initGameStart();
                
                if (players == 4) {
                    _scriptMultiplayerPlayer4_4.initGameStart();
                }

                AudioController.Play("countdown2");
                tmp = Localization.Localize("Play!");
                Player4_1_textCountdown.text = Player4_2_textCountdown.text = Player4_3_textCountdown.text = Player4_4_textCountdown.text = tmp;
                ActiveAnimation.Play(Player4_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player4_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player4_3_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                if (players == 4) {
                    ActiveAnimation.Play(Player4_4_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                }

                btnPause.GetComponent<UIButton>().isEnabled = true;

                _scriptMultiplayerPlayer4_1.startTheGame();
                _scriptMultiplayerPlayer4_2.startTheGame();
                _scriptMultiplayerPlayer4_3.startTheGame();
                if (players == 4) {
                    _scriptMultiplayerPlayer4_4.startTheGame();
                }
                AudioController.PlayMusic("multiplayer");
                InvokeRepeating("Countdown",1f,1f);

                LeanTween.value(gameObject, "animTimeBar", 1f, 0f, playtime, new object[] { "useEstimatedTime", false });
            }
        }
    }
    
    /// <summary>
    /// Starts a match from the menu; it is ignored at gameState 8 or while menus animate. The bonus
    /// checkbox is read before initTiles because GetRandomTile depends on bonusMarblesActive. The
    /// round counter, playtime snapshot, leader, scores, win counters and time bar are reset, and
    /// the layout for the chosen player count is switched on. The menu then slides out while the
    /// dim fades; since gameState is 8, that fade's completion shows the character panels.
    /// </summary>
    public void playClicked() {
        if (gameState != 8) {
            if (!animatingMenus) {
                System.GC.Collect();

                if (checkboxBonusMarbles.isChecked) {
                    bonusMarblesActive = true;
                } else {
                    bonusMarblesActive = false;
                }

                initTiles();

                btnPause.GetComponent<UIButton>().isEnabled = false;
                
                animatingMenus = true;
                gameState = 8;
                currentRound = 1;

                originalPlaytime = playtime;
                currentLeader = 0;

                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                flurryParams.Add("Players", players.ToString());
                flurryParams.Add("Rounds", rounds.ToString());
                flurryParams.Add("Playtime", playtime.ToString());
                if (bonusMarblesActive) {
                    flurryParams.Add("Bonusmarbles", "Yes");
                } else {
                    flurryParams.Add("Bonusmarbles", "No");
                }
                Plugin.sendFlurry("Multiplayer_Play_Clicked", flurryParams);

                // The time bar starts full and in its normal sprite and color; its red tween is
                // stopped in case the previous match ended in the last ten seconds.
                barGameTimeSlider.sliderValue = 1;
                barGameTimeForeground.GetComponent<UISprite>().spriteName = "barTime";
                barGameTimeForeground.GetComponent<TweenColor>().Reset();
                barGameTimeForeground.GetComponent<TweenColor>().enabled = false;
                barGameTimeForeground.GetComponent<UISprite>().color = GlobalVars.COLOR_FULL;

                if (players == 2) {
                    int i = 0;

                    Player1_Score = 0;
                    Player2_Score = 0;
                    Player1_RoundWins = 0;
                    Player2_RoundWins = 0;

                    Player2_1_Score_Label.text = Player2_2_Score_Label.text = "00000";
                
                    Player2_1_FX_Starshine.transform.localPosition = Vector3.zero;
                
                    playArea4Players.SetActive(false);
                    tilepool4Players.SetActive(false);
                    PanelHud4Players.SetActive(false);
                    playArea2Players.SetActive(true);
                    tilepool2Players.SetActive(true);
                    PanelHud2Players.SetActive(true);
                
                    // Markers beyond the wins needed are hidden, and the ones in use start in the
                    // disabled color, turning full color as wins arrive. With rounds 3, indices 0
                    // to 2 show and 3 to 4 are hidden.
                    if (rounds >= 3) {
                        for (i = 0; i < 5; i++) {
                            if (i < rounds) {
                                Player2_1_WinSprites[i].color = Player2_2_WinSprites[i].color = GlobalVars.COLOR_BUTTONTEXT_DISABLED;
                                NGUITools.SetActive(Player2_1_WinSprites[i].gameObject, true);
                                NGUITools.SetActive(Player2_2_WinSprites[i].gameObject, true);
                            } else {
                                Player2_1_WinSprites[i].color = Player2_2_WinSprites[i].color = GlobalVars.COLOR_FULL;
                                NGUITools.SetActive(Player2_1_WinSprites[i].gameObject, false);
                                NGUITools.SetActive(Player2_2_WinSprites[i].gameObject, false);
                            }
                        }
                        NGUITools.SetActive(Player2_1_GroupWinSprites, true);
                        NGUITools.SetActive(Player2_2_GroupWinSprites, true);
                    } else {
                        NGUITools.SetActive(Player2_1_GroupWinSprites, false);
                        NGUITools.SetActive(Player2_2_GroupWinSprites, false);
                    }
                } else if (players >= 3) {
                    int i = 0;

                    Player1_Score = 0;
                    Player2_Score = 0;
                    Player3_Score = 0;
                    Player4_Score = 0;
                    Player1_RoundWins = 0;
                    Player2_RoundWins = 0;
                    Player3_RoundWins = 0;
                    Player4_RoundWins = 0;

                    Player4_1_Score_Label.text = Player4_2_Score_Label.text = Player4_3_Score_Label.text = Player4_4_Score_Label.text = "00000";

                    Player4_1_FX_Starshine.transform.localPosition = Vector3.zero;
                
                    playArea2Players.SetActive(false);
                    tilepool2Players.SetActive(false);
                    PanelHud2Players.SetActive(false);
                    playArea4Players.SetActive(true);
                    tilepool4Players.SetActive(true);
                    PanelHud4Players.SetActive(true);
                    
                    if (rounds >= 3) {
                        for (i = 0; i < 5; i++) {
                            if (i < rounds) {
                                Player4_1_WinSprites[i].color = Player4_2_WinSprites[i].color = Player4_3_WinSprites[i].color = Player4_4_WinSprites[i].color = GlobalVars.COLOR_BUTTONTEXT_DISABLED;
                                NGUITools.SetActive(Player4_1_WinSprites[i].gameObject, true);
                                NGUITools.SetActive(Player4_2_WinSprites[i].gameObject, true);
                                NGUITools.SetActive(Player4_3_WinSprites[i].gameObject, true);
                                NGUITools.SetActive(Player4_4_WinSprites[i].gameObject, true);
                            } else {
                                Player4_1_WinSprites[i].color = Player4_2_WinSprites[i].color = Player4_3_WinSprites[i].color = Player4_4_WinSprites[i].color = GlobalVars.COLOR_FULL;
                                NGUITools.SetActive(Player4_1_WinSprites[i].gameObject, false);
                                NGUITools.SetActive(Player4_2_WinSprites[i].gameObject, false);
                                NGUITools.SetActive(Player4_3_WinSprites[i].gameObject, false);
                                NGUITools.SetActive(Player4_4_WinSprites[i].gameObject, false);
                            }
                        }
                        NGUITools.SetActive(Player4_1_GroupWinSprites, true);
                        NGUITools.SetActive(Player4_2_GroupWinSprites, true);
                        NGUITools.SetActive(Player4_3_GroupWinSprites, true);
                        NGUITools.SetActive(Player4_4_GroupWinSprites, true);
                    } else {
                        NGUITools.SetActive(Player4_1_GroupWinSprites, false);
                        NGUITools.SetActive(Player4_2_GroupWinSprites, false);
                        NGUITools.SetActive(Player4_3_GroupWinSprites, false);
                        NGUITools.SetActive(Player4_4_GroupWinSprites, false);
                    }

                    // For 3 players the fourth quadrant is covered, its score label blanked and
                    // its MultiplayerPlayer disabled. showWinner undoes this when the match ends.
                    if (players == 3) {
                        NGUITools.SetActive(Player4_4_Black, true);
                        NGUITools.SetActive(Player4_4_GroupWinSprites, false);
                        Player4_4_BgCharacter.SetActive(false);
                        Player4_4_BgSidekick.SetActive(false);
                        Player4_4_Grid.SetActive(false);
                        Player4_4_Score_Label.text = string.Empty;
                        _scriptMultiplayerPlayer4_4.enabled = false;
                    } else {
                        NGUITools.SetActive(Player4_4_Black, false);
                        Player4_4_BgCharacter.SetActive(true);
                        Player4_4_BgSidekick.SetActive(true);
                        Player4_4_Grid.SetActive(true);
                        _scriptMultiplayerPlayer4_4.enabled = true;
                    }
                }

                // The menu slide-out and the dim fade run together; the dim's completion callback,
                // not the slide, triggers character selection.
                StartCoroutine("animateWindowFadeOut");
                blackWindowsFadeOut();
            }
        }
    }

    /// <summary>
    /// Invoked once per second. At 10 seconds left the bar turns red with a color tween and the
    /// ticking sound starts; at 0 the round ends. With 60 seconds these happen on the 50th and 60th
    /// call. Extra time starts at 10, so its first tick gives 9 and the red switch does not occur.
    /// </summary>
    void Countdown() {
        playtime--;
        if (playtime <= 0) {
            EndTheGame();
        } else if (playtime == 10) {
            barGameTimeForeground.GetComponent<UISprite>().spriteName = "barTimeRed";
            barGameTimeForeground.GetComponent<TweenColor>().Reset();
            barGameTimeForeground.GetComponent<TweenColor>().enabled = true;

            AudioController.Play("clockticking");
        }
    }
    
    /// <summary>
    /// Acts only while gameState is 1, so further calls for the same round are ignored. It moves to
    /// state 3, stops the countdown and the round sounds, pins the bar at 0 and hands over to
    /// waitForGamesToEnd.
    /// </summary>
    public void EndTheGame() {
        if (gameState == 1) {
            Plugin.sendFlurry("Multiplayer_Game_End");

            gameState = 3;
            CancelInvoke("Countdown");
            playtime = 0;
            barGameTimeSlider.sliderValue = 0;
            barGameTimeForeground.GetComponent<TweenColor>().Reset();
            barGameTimeForeground.GetComponent<TweenColor>().enabled = false;
        
            if (AudioController.IsPlaying("multiplayer")) {
                AudioController.StopMusic(2.0f);
            }
            if (AudioController.IsPlaying("clockticking")) {
                AudioController.Stop("clockticking");
            }
            if (AudioController.IsPlaying("sparkling")) {
                AudioController.Stop("sparkling");
            }
            
            StartCoroutine("waitForGamesToEnd");
        }
    }

    /// <summary>
    /// Flashes 'Time Up!', waits for the length of the countdown label's clip, and then starts
    /// gameEndChecks on each seat still in the game. It waits until checkIfGamesFinished sees every
    /// seat report allDone, and only then starts checkRoundWinner.
    /// </summary>
    private IEnumerator waitForGamesToEnd() {
        if (players == 2) {
            Player2_1_textCountdown.text = Player2_2_textCountdown.text = Localization.Localize("Time Up!");
            ActiveAnimation.Play(Player2_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
            ActiveAnimation.Play(Player2_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
            yield return new WaitForSeconds(Player2_2_labelCountdown.animation.clip.length);
            
            // gameEndChecks is started by name on the player component itself, so it runs on that
            // object's coroutine list.
            _scriptMultiplayerPlayer2_1.StartCoroutine("gameEndChecks");
            _scriptMultiplayerPlayer2_2.StartCoroutine("gameEndChecks");

            yield return StartCoroutine("checkIfGamesFinished");
        } else if (players >= 3) {
            Player4_1_textCountdown.text = Player4_2_textCountdown.text = Player4_3_textCountdown.text = Player4_4_textCountdown.text = Localization.Localize("Time Up!");
            
            // Seats taken out in an earlier extra time get no 'Time Up!' flash and start no end
            // checks.
            if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                ActiveAnimation.Play(Player4_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
            }
            if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                ActiveAnimation.Play(Player4_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
            }
            if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                ActiveAnimation.Play(Player4_3_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
            }
            if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                ActiveAnimation.Play(Player4_4_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
            }
            
            yield return new WaitForSeconds(Player4_1_labelCountdown.animation.clip.length);
            
            if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                _scriptMultiplayerPlayer4_1.StartCoroutine("gameEndChecks");
            }
            if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                _scriptMultiplayerPlayer4_2.StartCoroutine("gameEndChecks");
            }
            if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                _scriptMultiplayerPlayer4_3.StartCoroutine("gameEndChecks");
            }
            if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                _scriptMultiplayerPlayer4_4.StartCoroutine("gameEndChecks");
            }
            
            yield return StartCoroutine("checkIfGamesFinished");
        }
        
        StartCoroutine("checkRoundWinner");
    }

    /// <summary>
    /// Polls once per frame until every seat in the match has allDone set. For 3 and 4 players this
    /// includes seats removed during extra time, so their allDone must also be true for the wait to
    /// end.
    /// </summary>
    private IEnumerator checkIfGamesFinished() {
        bool gamesFinished = false;
        while (!gamesFinished) {
            if ((players == 2 && _scriptMultiplayerPlayer2_1.allDone && _scriptMultiplayerPlayer2_2.allDone) || 
                (players == 3 && _scriptMultiplayerPlayer4_1.allDone && _scriptMultiplayerPlayer4_2.allDone && _scriptMultiplayerPlayer4_3.allDone) ||
                (players == 4 && _scriptMultiplayerPlayer4_1.allDone && _scriptMultiplayerPlayer4_2.allDone && _scriptMultiplayerPlayer4_3.allDone && _scriptMultiplayerPlayer4_4.allDone)) {
                gamesFinished = true;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Judges the round one second after all boards finish. A seat with a strictly higher score
    /// than all others gets a round win, the winner's label style and 'You win!'; the others still
    /// in the game get 'Bad luck'. After the star effect, shown only when more than one win is
    /// needed, the match either ends in showWinner or goes on to startNewRound. A shared top score
    /// instead gives the tied seats 10 seconds of extra time in the same round.
    /// </summary>
    private IEnumerator checkRoundWinner() {
        yield return new WaitForSeconds(1f);

        string tmp = string.Empty;
        if (players == 2) {
            if (Player1_Score > Player2_Score) {
                Player1_RoundWins++;
                // The winner's label takes the leader color and the fixed scale with its tween
                // stopped; the other label returns to white, native size and no tween.
                Player2_1_Score_Label.color = colorLeader;
                Player2_1_Score_Label.transform.localScale = new Vector3(sizeLabelLeader, sizeLabelLeader, 1f);
                Player2_1_Score_Label_Tween.Reset();
                Player2_1_Score_Label_Tween.enabled = false;
                Player2_2_Score_Label.MakePixelPerfect();
                Player2_2_Score_Label.color = Color.white;
                Player2_2_Score_Label_Tween.enabled = false;

                tmp = Localization.Localize("You win!");
                StartCoroutine(_scriptMultiplayerPlayer2_1.showNotification(tmp));
                tmp = Localization.Localize("Bad luck");
                StartCoroutine(_scriptMultiplayerPlayer2_2.showNotification(tmp));
                
                yield return new WaitForSeconds(2f);

                if (rounds > 1) {
                    AudioController.Play("multiplayerstar");
                    // The win counter minus one picks the marker, so the first win lights index 0.
                    // The starshine is cleared before it is moved and shown so that particles from
                    // the previous win do not carry over.
                    Player2_1_FX_Starshine.transform.localPosition = Player2_1_WinSprites[Player1_RoundWins - 1].transform.localPosition;
                    Player2_1_FX_Starshine.particleSystem.Clear(true);
                    Player2_1_FX_Starshine.SetActive(true);
                    Player2_1_FX_Starshine.particleSystem.Play(true);

                    Player2_1_WinSprites[Player1_RoundWins - 1].color = GlobalVars.COLOR_FULL;
                    
                    yield return new WaitForSeconds(1f);
                }

                // Reaching the wins needed ends the match; otherwise the next round starts after
                // another second.
                if (Player1_RoundWins >= rounds) {
                    StartCoroutine(showWinner(1));
                } else {
                    yield return new WaitForSeconds(1f);
                    startNewRound();
                }
                
                // Boards are cleared after the branch above. StartGamePlay, started from
                // startNewRound, first yields for 2 seconds, so these calls run before the new
                // round's intro.
                _scriptMultiplayerPlayer2_1.deleteVisibleTiles();
                _scriptMultiplayerPlayer2_2.deleteVisibleTiles();
            } else if (Player2_Score > Player1_Score) {
                Player2_RoundWins++;
                Player2_2_Score_Label.color = colorLeader;
                Player2_2_Score_Label.transform.localScale = new Vector3(sizeLabelLeader, sizeLabelLeader, 1f);
                Player2_2_Score_Label_Tween.Reset();
                Player2_2_Score_Label_Tween.enabled = false;
                Player2_1_Score_Label.MakePixelPerfect();
                Player2_1_Score_Label.color = Color.white;
                Player2_1_Score_Label_Tween.enabled = false;

                tmp = Localization.Localize("You win!");
                StartCoroutine(_scriptMultiplayerPlayer2_2.showNotification(tmp));
                tmp = Localization.Localize("Bad luck");
                StartCoroutine(_scriptMultiplayerPlayer2_1.showNotification(tmp));
                
                yield return new WaitForSeconds(2f);

                if (rounds > 1) {
                    AudioController.Play("multiplayerstar");
                    Player2_2_FX_Starshine.transform.localPosition = Player2_2_WinSprites[Player2_RoundWins - 1].transform.localPosition;
                    Player2_2_FX_Starshine.particleSystem.Clear(true);
                    Player2_2_FX_Starshine.SetActive(true);
                    Player2_2_FX_Starshine.particleSystem.Play(true);

                    Player2_2_WinSprites[Player2_RoundWins - 1].color = GlobalVars.COLOR_FULL;
                    
                    yield return new WaitForSeconds(1f);
                }

                if (Player2_RoundWins >= rounds) {
                    StartCoroutine(showWinner(2));
                } else {
                    yield return new WaitForSeconds(1f);
                    startNewRound();
                }
                
                _scriptMultiplayerPlayer2_1.deleteVisibleTiles();
                _scriptMultiplayerPlayer2_2.deleteVisibleTiles();
            } else {
                // Equal scores with 2 players record no win. playtime becomes 10, both boards
                // continue through continueGameOnExtraTime, and sudden-death music plays. Setting
                // gameState back to 1 lets the next time-up judge the round again, repeating until
                // the scores differ.
                tmp = Localization.Localize("Tie!");
                StartCoroutine(_scriptMultiplayerPlayer2_1.showNotification(tmp));
                StartCoroutine(_scriptMultiplayerPlayer2_2.showNotification(tmp));

                yield return new WaitForSeconds(2f);
                
                tmp = Localization.Localize("Extra time!");
                Player2_1_textCountdown.text = Player2_2_textCountdown.text = tmp;
                ActiveAnimation.Play(Player2_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player2_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);

                yield return new WaitForSeconds(2f);

                AudioController.Play("countdown2");
                tmp = Localization.Localize("Play!");
                Player2_1_textCountdown.text = Player2_2_textCountdown.text = tmp;
                ActiveAnimation.Play(Player2_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                ActiveAnimation.Play(Player2_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                
                btnPause.GetComponent<UIButton>().isEnabled = true;
                
                // The bar tween below uses this value as its duration, so the bar empties over the
                // 10 seconds of extra time.
                playtime = 10;
                _scriptMultiplayerPlayer2_1.continueGameOnExtraTime();
                _scriptMultiplayerPlayer2_2.continueGameOnExtraTime();

                barGameTimeSlider.sliderValue = 1;
                barGameTimeForeground.GetComponent<UISprite>().spriteName = "barTime";
                barGameTimeForeground.GetComponent<TweenColor>().Reset();
                barGameTimeForeground.GetComponent<TweenColor>().enabled = false;
                barGameTimeForeground.GetComponent<UISprite>().color = GlobalVars.COLOR_FULL;
                
                InvokeRepeating("Countdown",1f,1f);
                AudioController.PlayMusic("suddendeath");

                LeanTween.value(gameObject, "animTimeBar", 1f, 0f, playtime, new object[] { "useEstimatedTime", false });
                gameState = 1;
            }
        } else if (players >= 3) {
            // For 3 or 4 players the round winner must beat every other seat in play; the fourth
            // seat is compared only when players is 4.
            if ((players == 3 && Player1_Score > Player2_Score && Player1_Score > Player3_Score) ||
                (players == 4 && Player1_Score > Player2_Score && Player1_Score > Player3_Score && Player1_Score > Player4_Score)) {
                Player1_RoundWins++;
                Player4_1_Score_Label.color = colorLeader;
                Player4_1_Score_Label.transform.localScale = new Vector3(sizeLabelLeader, sizeLabelLeader, 1f);
                Player4_1_Score_Label_Tween.Reset();
                Player4_1_Score_Label_Tween.enabled = false;
                Player4_2_Score_Label.MakePixelPerfect();
                Player4_2_Score_Label.color = Color.white;
                Player4_2_Score_Label_Tween.enabled = false;
                Player4_3_Score_Label.MakePixelPerfect();
                Player4_3_Score_Label.color = Color.white;
                Player4_3_Score_Label_Tween.enabled = false;
                // In a 3-player match the fourth label was blanked by playClicked and is left
                // untouched.
                if (players == 4) {
                    Player4_4_Score_Label.MakePixelPerfect();
                    Player4_4_Score_Label.color = Color.white;
                    Player4_4_Score_Label_Tween.enabled = false;
                }

                tmp = Localization.Localize("You win!");
                StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp));

                tmp = Localization.Localize("Bad luck");
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp));
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp));
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp));
                }

                yield return new WaitForSeconds(2f);

                if (rounds > 1) {
                    AudioController.Play("multiplayerstar");
                    // Same marker logic as the 2-player branch, using the quadrant seat's own win
                    // sprites and starshine.
                    Player4_1_FX_Starshine.transform.localPosition = Player4_1_WinSprites[Player1_RoundWins - 1].transform.localPosition;
                    Player4_1_FX_Starshine.particleSystem.Clear(true);
                    Player4_1_FX_Starshine.SetActive(true);
                    Player4_1_FX_Starshine.particleSystem.Play(true);

                    Player4_1_WinSprites[Player1_RoundWins - 1].color = GlobalVars.COLOR_FULL;

                    yield return new WaitForSeconds(1f);
                }

                if (Player1_RoundWins >= rounds) {
                    StartCoroutine(showWinner(1));
                } else {
                    yield return new WaitForSeconds(1f);
                    startNewRound();
                }
                
                // Only seats still in the game have their boards cleared; seats removed in an
                // earlier extra time are skipped.
                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_1.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_2.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_3.deleteVisibleTiles();
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_4.deleteVisibleTiles();
                }
            } else if ((players == 3 && Player2_Score > Player1_Score && Player2_Score > Player3_Score) ||
                       (players == 4 && Player2_Score > Player1_Score && Player2_Score > Player3_Score && Player2_Score > Player4_Score)) {
                Player2_RoundWins++;
                Player4_2_Score_Label.color = colorLeader;
                Player4_2_Score_Label.transform.localScale = new Vector3(sizeLabelLeader, sizeLabelLeader, 1f);
                Player4_2_Score_Label_Tween.Reset();
                Player4_2_Score_Label_Tween.enabled = false;
                Player4_1_Score_Label.MakePixelPerfect();
                Player4_1_Score_Label.color = Color.white;
                Player4_1_Score_Label_Tween.enabled = false;
                Player4_3_Score_Label.MakePixelPerfect();
                Player4_3_Score_Label.color = Color.white;
                Player4_3_Score_Label_Tween.enabled = false;
                if (players == 4) {
                    Player4_4_Score_Label.MakePixelPerfect();
                    Player4_4_Score_Label.color = Color.white;
                    Player4_4_Score_Label_Tween.enabled = false;
                }

                tmp = Localization.Localize("You win!");
                StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp));

                tmp = Localization.Localize("Bad luck");
                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp));
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp));
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp));
                }

                yield return new WaitForSeconds(2f);

                if (rounds > 1) {
                    AudioController.Play("multiplayerstar");
                    Player4_2_FX_Starshine.transform.localPosition = Player4_2_WinSprites[Player2_RoundWins - 1].transform.localPosition;
                    Player4_2_FX_Starshine.particleSystem.Clear(true);
                    Player4_2_FX_Starshine.SetActive(true);
                    Player4_2_FX_Starshine.particleSystem.Play(true);

                    Player4_2_WinSprites[Player2_RoundWins - 1].color = GlobalVars.COLOR_FULL;

                    yield return new WaitForSeconds(1f);
                }

                if (Player2_RoundWins >= rounds) {
                    StartCoroutine(showWinner(2));
                } else {
                    yield return new WaitForSeconds(1f);
                    startNewRound();
                }
                
                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_1.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_2.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_3.deleteVisibleTiles();
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_4.deleteVisibleTiles();
                }
            } else if ((players == 3 && Player3_Score > Player1_Score && Player3_Score > Player2_Score) ||
                       (players == 4 && Player3_Score > Player1_Score && Player3_Score > Player2_Score && Player3_Score > Player4_Score)) {
                Player3_RoundWins++;
                Player4_3_Score_Label.color = colorLeader;
                Player4_3_Score_Label.transform.localScale = new Vector3(sizeLabelLeader, sizeLabelLeader, 1f);
                Player4_3_Score_Label_Tween.Reset();
                Player4_3_Score_Label_Tween.enabled = false;
                Player4_1_Score_Label.MakePixelPerfect();
                Player4_1_Score_Label.color = Color.white;
                Player4_1_Score_Label_Tween.enabled = false;
                Player4_2_Score_Label.MakePixelPerfect();
                Player4_2_Score_Label.color = Color.white;
                Player4_2_Score_Label_Tween.enabled = false;
                if (players == 4) {
                    Player4_4_Score_Label.MakePixelPerfect();
                    Player4_4_Score_Label.color = Color.white;
                    Player4_4_Score_Label_Tween.enabled = false;
                }

                tmp = Localization.Localize("You win!");
                StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp));

                tmp = Localization.Localize("Bad luck");
                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp));
                }
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp));
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp));
                }

                yield return new WaitForSeconds(2f);

                if (rounds > 1) {
                    AudioController.Play("multiplayerstar");
                    Player4_3_FX_Starshine.transform.localPosition = Player4_3_WinSprites[Player3_RoundWins - 1].transform.localPosition;
                    Player4_3_FX_Starshine.particleSystem.Clear(true);
                    Player4_3_FX_Starshine.SetActive(true);
                    Player4_3_FX_Starshine.particleSystem.Play(true);
                    
                    Player4_3_WinSprites[Player3_RoundWins - 1].color = GlobalVars.COLOR_FULL;

                    yield return new WaitForSeconds(1f);
                }

                if (Player3_RoundWins >= rounds) {
                    StartCoroutine(showWinner(3));
                } else {
                    yield return new WaitForSeconds(1f);
                    startNewRound();
                }

                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_1.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_2.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_3.deleteVisibleTiles();
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_4.deleteVisibleTiles();
                }
            } else if (players == 4 && Player4_Score > Player1_Score && Player4_Score > Player2_Score && Player4_Score > Player3_Score) {
                Player4_RoundWins++;
                Player4_4_Score_Label.color = colorLeader;
                Player4_4_Score_Label.transform.localScale = new Vector3(sizeLabelLeader, sizeLabelLeader, 1f);
                Player4_4_Score_Label_Tween.Reset();
                Player4_4_Score_Label_Tween.enabled = false;
                Player4_1_Score_Label.MakePixelPerfect();
                Player4_1_Score_Label.color = Color.white;
                Player4_1_Score_Label_Tween.enabled = false;
                Player4_2_Score_Label.MakePixelPerfect();
                Player4_2_Score_Label.color = Color.white;
                Player4_2_Score_Label_Tween.enabled = false;
                Player4_3_Score_Label.MakePixelPerfect();
                Player4_3_Score_Label.color = Color.white;
                Player4_3_Score_Label_Tween.enabled = false;

                tmp = Localization.Localize("You win!");
                StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp));

                tmp = Localization.Localize("Bad luck");
                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp));
                }
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp));
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp));
                }

                yield return new WaitForSeconds(2f);

                if (rounds > 1) {
                    AudioController.Play("multiplayerstar");
                    Player4_4_FX_Starshine.transform.localPosition = Player4_4_WinSprites[Player4_RoundWins - 1].transform.localPosition;
                    Player4_4_FX_Starshine.particleSystem.Clear(true);
                    Player4_4_FX_Starshine.SetActive(true);
                    Player4_4_FX_Starshine.particleSystem.Play(true);

                    Player4_4_WinSprites[Player4_RoundWins - 1].color = GlobalVars.COLOR_FULL;
                    
                    yield return new WaitForSeconds(1f);
                }

                if (Player4_RoundWins >= rounds) {
                    StartCoroutine(showWinner(4));
                } else {
                    yield return new WaitForSeconds(1f);
                    startNewRound();
                }
                
                if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_1.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_2.deleteVisibleTiles();
                }
                if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_3.deleteVisibleTiles();
                }
                if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                    _scriptMultiplayerPlayer4_4.deleteVisibleTiles();
                }
            } else {
                // extra time :(
                int playerWithHighscore = 1;
                // No strict winner. The scan over seats 1 to 4 uses >=, so the last seat holding
                // the top score is picked; then every seat with that same score is flagged as
                // tied. With scores 100, 150, 150 and 90, seat 3 is picked, seats 3 and 2 are
                // flagged, and seats 1 and 4 are left out.
                float highscore = Player1_Score;
                bool tieP1 = false;
                bool tieP2 = false;
                bool tieP3 = false;
                bool tieP4 = false;

                if (Player2_Score >= highscore) {
                    playerWithHighscore = 2;
                    highscore = Player2_Score;
                }
                if (Player3_Score >= highscore) {
                    playerWithHighscore = 3;
                    highscore = Player3_Score;
                }
                if (players == 4 && Player4_Score >= highscore) {
                    playerWithHighscore = 4;
                    highscore = Player4_Score;
                }
                
                switch (playerWithHighscore) {
                    case 1: tieP1 = true; break;
                    case 2: tieP2 = true; break;
                    case 3: tieP3 = true; break;
                    case 4: tieP4 = true; break;
                }

                if (Player1_Score == highscore && playerWithHighscore != 1) {
                    tieP1 = true;
                }
                if (Player2_Score == highscore && playerWithHighscore != 2) {
                    tieP2 = true;
                }
                if (Player3_Score == highscore && playerWithHighscore != 3) {
                    tieP3 = true;
                }
                if (players == 4 && Player4_Score == highscore && playerWithHighscore != 4) {
                    tieP4 = true;
                }

                tmp = Localization.Localize("Tie!");
                string tmp2 = Localization.Localize("Bad luck");
                
                // Tied seats see 'Tie!', and seats that are not tied but still in the game see
                // 'Bad luck'.
                if (tieP1) {
                    StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp));
                } else {
                    if (_scriptMultiplayerPlayer4_1.playerStillInTheGame) {
                        StartCoroutine(_scriptMultiplayerPlayer4_1.showNotification(tmp2));
                    }
                }

                if (tieP2) {
                    StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp));
                } else {
                    if (_scriptMultiplayerPlayer4_2.playerStillInTheGame) {
                        StartCoroutine(_scriptMultiplayerPlayer4_2.showNotification(tmp2));
                    }
                }

                if (tieP3) {
                    StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp));
                } else {
                    if (_scriptMultiplayerPlayer4_3.playerStillInTheGame) {
                        StartCoroutine(_scriptMultiplayerPlayer4_3.showNotification(tmp2));
                    }
                }

                if (tieP4) {
                    StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp));
                } else {
                    if (players == 4 && _scriptMultiplayerPlayer4_4.playerStillInTheGame) {
                        StartCoroutine(_scriptMultiplayerPlayer4_4.showNotification(tmp2));
                    }
                }

                yield return new WaitForSeconds(2f);
                
                tmp = Localization.Localize("Extra time!");
                // Seats that are not tied are taken out with removePlayerFromGame; the fourth seat
                // only when it exists. From here on, only the tied seats get the 'Play!' flash and
                // continueGameOnExtraTime.
                if (tieP1) {
                    Player4_1_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                } else {
                    _scriptMultiplayerPlayer4_1.removePlayerFromGame();
                }
                if (tieP2) {
                    Player4_2_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                } else {
                    _scriptMultiplayerPlayer4_2.removePlayerFromGame();
                }
                if (tieP3) {
                    Player4_3_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_3_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                } else {
                    _scriptMultiplayerPlayer4_3.removePlayerFromGame();
                }
                if (tieP4) {
                    Player4_4_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_4_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                } else {
                    if (players == 4) {
                        _scriptMultiplayerPlayer4_4.removePlayerFromGame();
                    }
                }

                yield return new WaitForSeconds(2f);

                AudioController.Play("countdown2");
                tmp = Localization.Localize("Play!");
                if (tieP1) {
                    Player4_1_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_1_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                }
                if (tieP2) {
                    Player4_2_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_2_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                }
                if (tieP3) {
                    Player4_3_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_3_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                }
                if (tieP4) {
                    Player4_4_textCountdown.text = tmp;
                    ActiveAnimation.Play(Player4_4_labelCountdown.animation, "animCountdown", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
                }
                
                btnPause.GetComponent<UIButton>().isEnabled = true;
                
                // Extra time is 10 seconds whatever duration was chosen, and currentRound does not
                // change. gameState 1 lets the next time-up judge the round again with the same
                // strict comparisons.
                playtime = 10;
                if (tieP1) {
                    _scriptMultiplayerPlayer4_1.continueGameOnExtraTime();
                }
                if (tieP2) {
                    _scriptMultiplayerPlayer4_2.continueGameOnExtraTime();
                }
                if (tieP3) {
                    _scriptMultiplayerPlayer4_3.continueGameOnExtraTime();
                }
                if (players == 4 && tieP4) {
                    _scriptMultiplayerPlayer4_4.continueGameOnExtraTime();
                }

                barGameTimeSlider.sliderValue = 1;
                barGameTimeForeground.GetComponent<UISprite>().spriteName = "barTime";
                barGameTimeForeground.GetComponent<TweenColor>().Reset();
                barGameTimeForeground.GetComponent<TweenColor>().enabled = false;
                barGameTimeForeground.GetComponent<UISprite>().color = GlobalVars.COLOR_FULL;
                
                InvokeRepeating("Countdown",1f,1f);
                AudioController.PlayMusic("suddendeath");
                LeanTween.value(gameObject, "animTimeBar", 1f, 0f, playtime, new object[] { "useEstimatedTime", false });
                gameState = 1;
            }
        }
    }

    /// <summary>
    /// Match end for seat number 1 to 4. It puts the winner panel over that seat's part of the
    /// screen and plays fireworks while the label cycles colors for about four seconds. It then
    /// resets match state, slides the menu back in and may show an ad.
    /// </summary>
    private IEnumerator showWinner(int player) {
        AudioController.Play("fireworks");
        
        Dictionary<string, string> flurryParams = new Dictionary<string, string>();
        flurryParams.Add("Winner", player.ToString());
        Plugin.sendFlurry("Multiplayer_Game_End", flurryParams);

        labelWinner.text = Localization.Localize("Player") + " " + player + " " + Localization.Localize("wins!");

        Quaternion rot = Quaternion.identity;
        // In the 2-player layout, seat 1 gets y -128 upright and seat 2 gets y 128 turned 180
        // degrees. In the quadrant layout, seats 1 and 2 sit below and seats 3 and 4 above and
        // turned, with x -96 or 96 matching adjustCameras (3 top-right, 4 top-left).
        if (players == 2) {
            if (player == 1) {
                rot.eulerAngles = new Vector3(0, 0, 0);
                PanelWinner.transform.localRotation = rot;
                PanelWinner.transform.localPosition = new Vector3(0, -128, 0);
            } else {
                rot.eulerAngles = new Vector3(0, 0, 180);
                PanelWinner.transform.localRotation = rot;
                PanelWinner.transform.localPosition = new Vector3(0, 128, 0);
            }
        } else {
            if (player == 1) {
                rot.eulerAngles = new Vector3(0, 0, 0);
                PanelWinner.transform.localRotation = rot;
                PanelWinner.transform.localPosition = new Vector3(-96, -128, 0);
            } else if (player == 2) {
                rot.eulerAngles = new Vector3(0, 0, 0);
                PanelWinner.transform.localRotation = rot;
                PanelWinner.transform.localPosition = new Vector3(96, -128, 0);
            } else if (player == 3) {
                rot.eulerAngles = new Vector3(0, 0, 180);
                PanelWinner.transform.localRotation = rot;
                PanelWinner.transform.localPosition = new Vector3(96, 128, 0);
            } else {
                rot.eulerAngles = new Vector3(0, 0, 180);
                PanelWinner.transform.localRotation = rot;
                PanelWinner.transform.localPosition = new Vector3(-96, 128, 0);
            }
        }
        NGUITools.SetActive(PanelWinner, true);

        yield return new WaitForSeconds(0.9f);

        NGUITools.SetActive(fxFireworks4.gameObject, true);
        fxFireworks4.Play();
        labelWinner.color = new Color(0.94f, 0.73f, 1.00f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(1.00f, 0.90f, 0.45f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(0.75f, 1.00f, 0.44f, 1.00f);
        yield return new WaitForSeconds(0.05f);

        NGUITools.SetActive(fxFireworks1.gameObject, true);
        fxFireworks1.Play();
        labelWinner.color = Color.white;
        yield return new WaitForSeconds(0.05f);

        yield return new WaitForSeconds(0.10f);

        NGUITools.SetActive(fxFireworks2.gameObject, true);
        fxFireworks2.Play();
        labelWinner.color = new Color(0.90f, 0.58f, 1.00f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(1.00f, 0.90f, 0.45f, 1.00f);
        yield return new WaitForSeconds(0.05f);

        NGUITools.SetActive(fxFireworks3.gameObject, true);
        fxFireworks3.Play();
        labelWinner.color = new Color(0.75f, 1.00f, 0.44f, 1.00f);
        yield return new WaitForSeconds(0.05f);

        labelWinner.color = Color.white;
        yield return new WaitForSeconds(0.05f);
        yield return new WaitForSeconds(0.10f);

        labelWinner.color = new Color(0.90f, 0.58f, 1.00f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(1.00f, 0.90f, 0.45f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(0.75f, 1.00f, 0.44f, 1.00f);
        yield return new WaitForSeconds(0.05f);

        labelWinner.color = Color.white;
        yield return new WaitForSeconds(0.05f);
        yield return new WaitForSeconds(0.20f);

        labelWinner.color = new Color(0.90f, 0.58f, 1.00f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(1.00f, 0.90f, 0.45f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(0.75f, 1.00f, 0.44f, 1.00f);
        yield return new WaitForSeconds(0.05f);
        labelWinner.color = new Color(0.94f, 0.73f, 1.00f, 1.00f);
        yield return new WaitForSeconds(2f);
        
        System.GC.Collect();

        // Unlike startNewRound, this returns to the menu state, so the next match needs Play
        // again. players and rounds stay as chosen, and playtime is restored from
        // originalPlaytime.
        gameState = 0;
        currentRound = 0;

        playtime = originalPlaytime;
        currentLeader = 0;

        // The last round's length is counted here because startNewRound does not run after it.
        previousGameLength += originalPlaytime;

        if (players == 2) {
            reset2PlayerGame();
        } else if (players >= 3) {
            reset4PlayerGame();
        }

        NGUITools.SetActive(PanelWinner, false);
        
        // The dim fades in with no callback; the next Play fades it out, which triggers character
        // selection.
        blackWindowsFadeIn(string.Empty);

        AudioController.Play("swoosh");
        ActiveAnimation.Play(PanelMenu.animation, "MoveRightToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);

        // animatingMenus stays true until the menu has finished sliding in, so Play and Home are
        // ignored during the return.
        yield return new WaitForSeconds(PanelMenu.animation.clip.length + 0.1f);
        animatingMenus = false;

        Plugin.sendFlurry("Multiplayer_Back_In_Menu");

        // Undoes the 3-player cover of the fourth quadrant so that a later 4-player match starts
        // from the normal state.
        if (players == 3) {
            NGUITools.SetActive(Player4_4_Black, false);
            Player4_4_BgCharacter.SetActive(true);
            Player4_4_BgSidekick.SetActive(true);
            Player4_4_Grid.SetActive(true);
            _scriptMultiplayerPlayer4_4.enabled = true;
        }

        // Ad decision once at least timeBeforeAd seconds have built up. If the ad script allows an
        // ad, the counter resets only when showAd reports success, so an unsuccessful attempt
        // leaves it above the threshold for the next match's end. If no ad is allowed, the counter
        // resets anyway.
        if (previousGameLength >= timeBeforeAd) {
            if (_scriptAdScript.okToShowMultiplayerAd()) {
                if (_scriptAdScript.showAd()) {
                    previousGameLength = 0;
                }
            } else {
                previousGameLength = 0;
            }
        }
    }

    /// <summary>
    /// Prepares the next round of the same match. It sets a new board, and gameState 4 so
    /// StartGamePlay's check passes without another ready round. It also advances the round
    /// counter, restores playtime, adds the finished round's length toward the ad threshold, and
    /// resets scores, labels and leader effects. Round-win counters carry over.
    /// </summary>
    private void startNewRound() {
        Dictionary<string, string> flurryParams = new Dictionary<string, string>();
        flurryParams.Add("P1 wins", Player1_RoundWins.ToString());
        flurryParams.Add("P2 wins", Player2_RoundWins.ToString());
        flurryParams.Add("P3 wins", Player3_RoundWins.ToString());
        flurryParams.Add("P4 wins", Player4_RoundWins.ToString());
        Plugin.sendFlurry("Multiplayer_Back_In_Menu", flurryParams);

        System.GC.Collect();
        
        initTiles();

        gameState = 4;
        currentRound++;

        playtime = originalPlaytime;
        currentLeader = 0;

        previousGameLength += originalPlaytime;
        
        if (players == 2) {
            reset2PlayerGame();
        } else {
            reset4PlayerGame();
        }

        StartCoroutine("StartGamePlay");
    }

    /// <summary>
    /// Per-round reset for the 2-player layout; win counters and markers are left as they are. The
    /// ready flags are cleared here, but StartGamePlay does not read them.
    /// </summary>
    private void reset2PlayerGame() {
        Player1_Score = 0;
        Player2_Score = 0;
        
        Player2_1_Score_Label.text = Player2_2_Score_Label.text = "00000";

        player1Ready = player2Ready = false;
        barGameTimeSlider.sliderValue = 1;
        barGameTimeForeground.GetComponent<UISprite>().spriteName = "barTime";
        barGameTimeForeground.GetComponent<TweenColor>().Reset();
        barGameTimeForeground.GetComponent<TweenColor>().enabled = false;
        barGameTimeForeground.GetComponent<UISprite>().color = GlobalVars.COLOR_FULL;

        Player2_1_Score_Label.color = Color.white;
        Player2_1_Score_Label_Tween.enabled = false;
        Player2_1_Score_Label.MakePixelPerfect();
        Player2_2_Score_Label.color = Color.white;
        Player2_2_Score_Label_Tween.enabled = false;
        Player2_2_Score_Label.MakePixelPerfect();
        
        Player2_1_FX_Leader.particleSystem.Stop();
        Player2_1_FX_Leader.particleSystem.Clear(true);
        Player2_1_FX_Leader.SetActive(false);
        
        Player2_2_FX_Leader.particleSystem.Stop();
        Player2_2_FX_Leader.particleSystem.Clear(true);
        Player2_2_FX_Leader.SetActive(false);
    }

    /// <summary>
    /// Same reset for the quadrant layout. It stops all four leader effects whatever the player
    /// count, and for 3 players blanks the fourth score label again, since the line above has just
    /// set it to '00000'.
    /// </summary>
    private void reset4PlayerGame() {
        Player1_Score = 0;
        Player2_Score = 0;
        Player3_Score = 0;
        Player4_Score = 0;
        
        Player4_1_Score_Label.text = Player4_2_Score_Label.text = Player4_3_Score_Label.text = Player4_4_Score_Label.text = "00000";
        
        player1Ready = player2Ready = player3Ready = player4Ready = false;
        barGameTimeSlider.sliderValue = 1;
        barGameTimeForeground.GetComponent<UISprite>().spriteName = "barTime";
        barGameTimeForeground.GetComponent<TweenColor>().Reset();
        barGameTimeForeground.GetComponent<TweenColor>().enabled = false;
        barGameTimeForeground.GetComponent<UISprite>().color = GlobalVars.COLOR_FULL;

        Player4_1_FX_Leader.particleSystem.Stop();
        Player4_1_FX_Leader.particleSystem.Clear(true);
        Player4_1_FX_Leader.SetActive(false);
        
        Player4_2_FX_Leader.particleSystem.Stop();
        Player4_2_FX_Leader.particleSystem.Clear(true);
        Player4_2_FX_Leader.SetActive(false);
        
        Player4_3_FX_Leader.particleSystem.Stop();
        Player4_3_FX_Leader.particleSystem.Clear(true);
        Player4_3_FX_Leader.SetActive(false);
        
        Player4_4_FX_Leader.particleSystem.Stop();
        Player4_4_FX_Leader.particleSystem.Clear(true);
        Player4_4_FX_Leader.SetActive(false);

        if (players == 3) {
            Player4_4_Score_Label.text = string.Empty;
        }

        Player4_1_Score_Label.color = Color.white;
        Player4_1_Score_Label_Tween.enabled = false;
        Player4_1_Score_Label.MakePixelPerfect();
        Player4_2_Score_Label.color = Color.white;
        Player4_2_Score_Label_Tween.enabled = false;
        Player4_2_Score_Label.MakePixelPerfect();
        Player4_3_Score_Label.color = Color.white;
        Player4_3_Score_Label_Tween.enabled = false;
        Player4_3_Score_Label.MakePixelPerfect();
        Player4_4_Score_Label.color = Color.white;
        Player4_4_Score_Label_Tween.enabled = false;
        Player4_4_Score_Label.MakePixelPerfect();
    }

    /// <summary>
    /// Slides the menu out to the left and waits for the clip plus 0.1 seconds before parking the
    /// panel at PanelMenuPos. It clears animatingMenus one second later, so Play and Home stay
    /// blocked through the whole slide.
    /// </summary>
    private IEnumerator animateWindowFadeOut() {
        AudioController.Play("swoosh");
        ActiveAnimation.Play(PanelMenu.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
        
        yield return new WaitForSeconds(PanelMenu.animation.clip.length + 0.1f);
        PanelMenu.transform.localPosition = PanelMenuPos;

        yield return new WaitForSeconds(1f);
        animatingMenus = false;
    }

    /// <summary>
    /// Receives LeanTween's value by method name from the tweens started in StartGamePlay and
    /// checkRoundWinner, so the name must match those string arguments.
    /// </summary>
    private void animTimeBar(float timeValue) {
        barGameTimeSlider.sliderValue = timeValue;
    }

    /// <summary>
    /// The menu buttons act as radio groups. The chosen button gets the blue sprite and is disabled
    /// so it cannot be clicked again, the other two are re-enabled with the active sprite, and then
    /// the setting is stored. Start calls one handler per group to set the defaults.
    /// </summary>
    public void players2Clicked() {
        spriteButtonPlayers2.spriteName = "button-small-blue";
        buttonPlayers2.isEnabled = false;

        spriteButtonPlayers3.spriteName = "button-small-active";
        buttonPlayers3.isEnabled = true;
        
        spriteButtonPlayers4.spriteName = "button-small-active";
        buttonPlayers4.isEnabled = true;

        players = 2;
    }
    
    public void players3Clicked() {
        spriteButtonPlayers3.spriteName = "button-small-blue";
        buttonPlayers3.isEnabled = false;

        spriteButtonPlayers2.spriteName = "button-small-active";
        buttonPlayers2.isEnabled = true;
        
        spriteButtonPlayers4.spriteName = "button-small-active";
        buttonPlayers4.isEnabled = true;

        players = 3;
    }
    
    public void players4Clicked() {
        spriteButtonPlayers4.spriteName = "button-small-blue";
        buttonPlayers4.isEnabled = false;

        spriteButtonPlayers2.spriteName = "button-small-active";
        buttonPlayers2.isEnabled = true;
        
        spriteButtonPlayers3.spriteName = "button-small-active";
        buttonPlayers3.isEnabled = true;

        players = 4;
    }

    /// <summary>
    /// One win needed makes playClicked hide the win markers and checkRoundWinner skip the star
    /// effect.
    /// </summary>
    public void rounds1Clicked() {
        spriteButtonRounds1.spriteName = "button-small-blue";
        buttonRounds1.isEnabled = false;

        spriteButtonRounds3.spriteName = "button-small-active";
        buttonRounds3.isEnabled = true;
        
        spriteButtonRounds5.spriteName = "button-small-active";
        buttonRounds5.isEnabled = true;

        rounds = 1;
    }
    
    public void rounds3Clicked() {
        spriteButtonRounds3.spriteName = "button-small-blue";
        buttonRounds3.isEnabled = false;

        spriteButtonRounds1.spriteName = "button-small-active";
        buttonRounds1.isEnabled = true;
        
        spriteButtonRounds5.spriteName = "button-small-active";
        buttonRounds5.isEnabled = true;

        rounds = 3;
    }
    
    public void rounds5Clicked() {
        spriteButtonRounds5.spriteName = "button-small-blue";
        buttonRounds5.isEnabled = false;

        spriteButtonRounds1.spriteName = "button-small-active";
        buttonRounds1.isEnabled = true;
        
        spriteButtonRounds3.spriteName = "button-small-active";
        buttonRounds3.isEnabled = true;

        rounds = 5;
    }
    
    /// <summary>
    /// playtime is in seconds; playClicked copies it to originalPlaytime when the match starts.
    /// </summary>
    public void duration30Clicked() {
        spriteButtonDuration30.spriteName = "button-small-blue";
        buttonDuration30.isEnabled = false;

        spriteButtonDuration60.spriteName = "button-small-active";
        buttonDuration60.isEnabled = true;
        
        spriteButtonDuration90.spriteName = "button-small-active";
        buttonDuration90.isEnabled = true;

        playtime = 30;
    }
    
    public void duration60Clicked() {
        spriteButtonDuration60.spriteName = "button-small-blue";
        buttonDuration60.isEnabled = false;

        spriteButtonDuration30.spriteName = "button-small-active";
        buttonDuration30.isEnabled = true;
        
        spriteButtonDuration90.spriteName = "button-small-active";
        buttonDuration90.isEnabled = true;

        playtime = 60;
    }
    
    public void duration90Clicked() {
        spriteButtonDuration90.spriteName = "button-small-blue";
        buttonDuration90.isEnabled = false;

        spriteButtonDuration30.spriteName = "button-small-active";
        buttonDuration30.isEnabled = true;
        
        spriteButtonDuration60.spriteName = "button-small-active";
        buttonDuration60.isEnabled = true;

        playtime = 90;
    }
    
    /// <summary>
    /// Reskins one seat's backdrop for a character numbered 1 to 4, turned into a zero-based index.
    /// Character 3 uses color entry 2 and the sprites 'bg2', '2character' and '2sidekick'. The seat
    /// number means Player2_n in the 2-player layout and Player4_n otherwise, and a character
    /// outside 1 to 4 makes the color lookup go out of range.
    /// </summary>
    private void changeCharacter(int player, int character) {
        int characterValue = character - 1;
        
        if (players == 2) {
            if (player == 1) {
                Player2_1_BackgroundColor.color = GlobalVars.COLOR_CHARACTER_BACKGROUND[characterValue];
                Player2_1_BackgroundEnvironment.SetSprite("bg" + characterValue);
                Player2_1_BackgroundCharacter.SetSprite(characterValue + "character");
                Player2_1_BackgroundSidekick.SetSprite(characterValue + "sidekick");
            } else if (player == 2) {
                Player2_2_BackgroundColor.color = GlobalVars.COLOR_CHARACTER_BACKGROUND[characterValue];
                Player2_2_BackgroundEnvironment.SetSprite("bg" + characterValue);
                Player2_2_BackgroundCharacter.SetSprite(characterValue + "character");
                Player2_2_BackgroundSidekick.SetSprite(characterValue + "sidekick");
            }
        } else if (players >= 3) {
            if (player == 1) {
                Player4_1_BackgroundColor.color = GlobalVars.COLOR_CHARACTER_BACKGROUND[characterValue];
                Player4_1_BackgroundEnvironment.SetSprite("bg" + characterValue);
                Player4_1_BackgroundCharacter.SetSprite(characterValue + "character");
                Player4_1_BackgroundSidekick.SetSprite(characterValue + "sidekick");
            } else if (player == 2) {
                Player4_2_BackgroundColor.color = GlobalVars.COLOR_CHARACTER_BACKGROUND[characterValue];
                Player4_2_BackgroundEnvironment.SetSprite("bg" + characterValue);
                Player4_2_BackgroundCharacter.SetSprite(characterValue + "character");
                Player4_2_BackgroundSidekick.SetSprite(characterValue + "sidekick");
            } else if (player == 3) {
                Player4_3_BackgroundColor.color = GlobalVars.COLOR_CHARACTER_BACKGROUND[characterValue];
                Player4_3_BackgroundEnvironment.SetSprite("bg" + characterValue);
                Player4_3_BackgroundCharacter.SetSprite(characterValue + "character");
                Player4_3_BackgroundSidekick.SetSprite(characterValue + "sidekick");
            } else if (player == 4) {
                Player4_4_BackgroundColor.color = GlobalVars.COLOR_CHARACTER_BACKGROUND[characterValue];
                Player4_4_BackgroundEnvironment.SetSprite("bg" + characterValue);
                Player4_4_BackgroundCharacter.SetSprite(characterValue + "character");
                Player4_4_BackgroundSidekick.SetSprite(characterValue + "sidekick");
            }
        }
    }
    
    /// <summary>
    /// Returns this seat's four character buttons to the unselected look. The Character_* handlers
    /// call it first and then mark their own choice, so a single button ends up shown as selected.
    /// </summary>
    private void Player2_1_EnableAllCharacters() {
        buttonPlayer2_1_Character_1.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_1, false);
        NGUITools.SetActive(fadePlayer2_1_Character_1, true);
        
        buttonPlayer2_1_Character_2.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_2, false);
        NGUITools.SetActive(fadePlayer2_1_Character_2, true);
        
        buttonPlayer2_1_Character_3.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_3, false);
        NGUITools.SetActive(fadePlayer2_1_Character_3, true);
        
        buttonPlayer2_1_Character_4.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_4, false);
        NGUITools.SetActive(fadePlayer2_1_Character_4, true);
    }
    
    private void Player2_2_EnableAllCharacters() {
        buttonPlayer2_2_Character_1.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_1, false);
        NGUITools.SetActive(fadePlayer2_2_Character_1, true);
        
        buttonPlayer2_2_Character_2.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_2, false);
        NGUITools.SetActive(fadePlayer2_2_Character_2, true);
        
        buttonPlayer2_2_Character_3.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_3, false);
        NGUITools.SetActive(fadePlayer2_2_Character_3, true);
        
        buttonPlayer2_2_Character_4.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_4, false);
        NGUITools.SetActive(fadePlayer2_2_Character_4, true);
    }
    
    private void Player4_1_EnableAllCharacters() {
        buttonPlayer4_1_Character_1.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_1, false);
        NGUITools.SetActive(fadePlayer4_1_Character_1, true);
        
        buttonPlayer4_1_Character_2.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_2, false);
        NGUITools.SetActive(fadePlayer4_1_Character_2, true);
        
        buttonPlayer4_1_Character_3.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_3, false);
        NGUITools.SetActive(fadePlayer4_1_Character_3, true);
        
        buttonPlayer4_1_Character_4.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_4, false);
        NGUITools.SetActive(fadePlayer4_1_Character_4, true);
    }
    
    private void Player4_2_EnableAllCharacters() {
        buttonPlayer4_2_Character_1.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_1, false);
        NGUITools.SetActive(fadePlayer4_2_Character_1, true);
        
        buttonPlayer4_2_Character_2.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_2, false);
        NGUITools.SetActive(fadePlayer4_2_Character_2, true);
        
        buttonPlayer4_2_Character_3.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_3, false);
        NGUITools.SetActive(fadePlayer4_2_Character_3, true);
        
        buttonPlayer4_2_Character_4.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_4, false);
        NGUITools.SetActive(fadePlayer4_2_Character_4, true);
    }
    
    private void Player4_3_EnableAllCharacters() {
        buttonPlayer4_3_Character_1.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_1, false);
        NGUITools.SetActive(fadePlayer4_3_Character_1, true);
        
        buttonPlayer4_3_Character_2.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_2, false);
        NGUITools.SetActive(fadePlayer4_3_Character_2, true);
        
        buttonPlayer4_3_Character_3.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_3, false);
        NGUITools.SetActive(fadePlayer4_3_Character_3, true);
        
        buttonPlayer4_3_Character_4.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_4, false);
        NGUITools.SetActive(fadePlayer4_3_Character_4, true);
    }
    
    private void Player4_4_EnableAllCharacters() {
        buttonPlayer4_4_Character_1.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_1, false);
        NGUITools.SetActive(fadePlayer4_4_Character_1, true);
        
        buttonPlayer4_4_Character_2.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_2, false);
        NGUITools.SetActive(fadePlayer4_4_Character_2, true);
        
        buttonPlayer4_4_Character_3.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_3, false);
        NGUITools.SetActive(fadePlayer4_4_Character_3, true);
        
        buttonPlayer4_4_Character_4.isEnabled = true;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_4, false);
        NGUITools.SetActive(fadePlayer4_4_Character_4, true);
    }

    /// <summary>
    /// One handler per seat and character, named after its button. Each clears the seat's
    /// selection, marks this character, stores the number and reskins the backdrop.
    /// </summary>
    public void Player2_1_Character_1() {
        Player2_1_EnableAllCharacters();

        buttonPlayer2_1_Character_1.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_1, true);
        NGUITools.SetActive(fadePlayer2_1_Character_1, false);
        
        Player2_1_Character = 1;

        changeCharacter(1, 1);
    }
    
    public void Player2_1_Character_2() {
        Player2_1_EnableAllCharacters();

        buttonPlayer2_1_Character_2.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_2, true);
        NGUITools.SetActive(fadePlayer2_1_Character_2, false);
        
        Player2_1_Character = 2;
        
        changeCharacter(1, 2);
    }
    
    public void Player2_1_Character_3() {
        Player2_1_EnableAllCharacters();

        buttonPlayer2_1_Character_3.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_3, true);
        NGUITools.SetActive(fadePlayer2_1_Character_3, false);
        
        Player2_1_Character = 3;
        
        changeCharacter(1, 3);
    }
    
    public void Player2_1_Character_4() {
        Player2_1_EnableAllCharacters();

        buttonPlayer2_1_Character_4.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_1_Character_4, true);
        NGUITools.SetActive(fadePlayer2_1_Character_4, false);
        
        Player2_1_Character = 4;
        
        changeCharacter(1, 4);
    }
    
    /// <summary>
    /// Hides the seat's selection panel by playing its show animation in reverse, which disables
    /// the panel at the end. It then marks the seat ready and checks whether the round can start;
    /// the flag keeps a second press from repeating this.
    /// </summary>
    public void player2_1_Ready() {
        if (!player1Ready) {
            ActiveAnimation.Play(PanelCharacterSelectionPlayer2_1.animation, "characterSelectionShow", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            player1Ready = true;
            
            checkIfAllPlayersReady();
        }
    }
    
    public void Player2_2_Character_1() {
        Player2_2_EnableAllCharacters();

        buttonPlayer2_2_Character_1.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_1, true);
        NGUITools.SetActive(fadePlayer2_2_Character_1, false);
        
        Player2_2_Character = 1;

        changeCharacter(2, 1);
    }
    
    public void Player2_2_Character_2() {
        Player2_2_EnableAllCharacters();

        buttonPlayer2_2_Character_2.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_2, true);
        NGUITools.SetActive(fadePlayer2_2_Character_2, false);
        
        Player2_2_Character = 2;

        changeCharacter(2, 2);
    }
    
    public void Player2_2_Character_3() {
        Player2_2_EnableAllCharacters();

        buttonPlayer2_2_Character_3.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_3, true);
        NGUITools.SetActive(fadePlayer2_2_Character_3, false);
        
        Player2_2_Character = 3;

        changeCharacter(2, 3);
    }
    
    public void Player2_2_Character_4() {
        Player2_2_EnableAllCharacters();

        buttonPlayer2_2_Character_4.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer2_2_Character_4, true);
        NGUITools.SetActive(fadePlayer2_2_Character_4, false);
        
        Player2_2_Character = 4;
        
        changeCharacter(2, 4);
    }
    
    public void player2_2_Ready() {
        if (!player2Ready) {
            // The top 2-player panel uses the upside-down variant of the show animation, reversed
            // here the same way.
            ActiveAnimation.Play(PanelCharacterSelectionPlayer2_2.animation, "characterSelectionUpsideShow", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            player2Ready = true;
            
            checkIfAllPlayersReady();
        }
    }
    
    public void Player4_1_Character_1() {
        Player4_1_EnableAllCharacters();

        buttonPlayer4_1_Character_1.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_1, true);
        NGUITools.SetActive(fadePlayer4_1_Character_1, false);
        
        Player4_1_Character = 1;

        // In the quadrant layout, the seat numbers passed to changeCharacter are 1 to 4 and map to
        // Player4_1 to Player4_4.
        changeCharacter(1, 1);
    }
    
    public void Player4_1_Character_2() {
        Player4_1_EnableAllCharacters();

        buttonPlayer4_1_Character_2.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_2, true);
        NGUITools.SetActive(fadePlayer4_1_Character_2, false);
        
        Player4_1_Character = 2;

        changeCharacter(1, 2);
    }
    
    public void Player4_1_Character_3() {
        Player4_1_EnableAllCharacters();

        buttonPlayer4_1_Character_3.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_3, true);
        NGUITools.SetActive(fadePlayer4_1_Character_3, false);
        
        Player4_1_Character = 3;

        changeCharacter(1, 3);
    }
    
    public void Player4_1_Character_4() {
        Player4_1_EnableAllCharacters();

        buttonPlayer4_1_Character_4.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_1_Character_4, true);
        NGUITools.SetActive(fadePlayer4_1_Character_4, false);
        
        Player4_1_Character = 4;

        changeCharacter(1, 4);
    }
    
    public void player4_1_Ready() {
        if (!player1Ready) {
            ActiveAnimation.Play(PanelCharacterSelectionPlayer4_1.animation, "characterSelectionShowP4_1", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            // Shares player1Ready with 2-player seat 1; one layout is active per match, so the
            // flag serves whichever is in use.
            player1Ready = true;
            
            checkIfAllPlayersReady();
        }
    }
    
    public void Player4_2_Character_1() {
        Player4_2_EnableAllCharacters();

        buttonPlayer4_2_Character_1.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_1, true);
        NGUITools.SetActive(fadePlayer4_2_Character_1, false);
        
        Player4_2_Character = 1;

        changeCharacter(2, 1);
    }
    
    public void Player4_2_Character_2() {
        Player4_2_EnableAllCharacters();

        buttonPlayer4_2_Character_2.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_2, true);
        NGUITools.SetActive(fadePlayer4_2_Character_2, false);
        
        Player4_2_Character = 2;

        changeCharacter(2, 2);
    }
    
    public void Player4_2_Character_3() {
        Player4_2_EnableAllCharacters();

        buttonPlayer4_2_Character_3.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_3, true);
        NGUITools.SetActive(fadePlayer4_2_Character_3, false);
        
        Player4_2_Character = 3;

        changeCharacter(2, 3);
    }
    
    public void Player4_2_Character_4() {
        Player4_2_EnableAllCharacters();

        buttonPlayer4_2_Character_4.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_2_Character_4, true);
        NGUITools.SetActive(fadePlayer4_2_Character_4, false);
        
        Player4_2_Character = 4;

        changeCharacter(2, 4);
    }
    
    public void player4_2_Ready() {
        if (!player2Ready) {
            ActiveAnimation.Play(PanelCharacterSelectionPlayer4_2.animation, "characterSelectionShowP4_2", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            player2Ready = true;
            
            checkIfAllPlayersReady();
        }
    }
    
    public void Player4_3_Character_1() {
        Player4_3_EnableAllCharacters();

        buttonPlayer4_3_Character_1.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_1, true);
        NGUITools.SetActive(fadePlayer4_3_Character_1, false);
        
        Player4_3_Character = 1;

        changeCharacter(3, 1);
    }
    
    public void Player4_3_Character_2() {
        Player4_3_EnableAllCharacters();

        buttonPlayer4_3_Character_2.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_2, true);
        NGUITools.SetActive(fadePlayer4_3_Character_2, false);
        
        Player4_3_Character = 2;

        changeCharacter(3, 2);
    }
    
    public void Player4_3_Character_3() {
        Player4_3_EnableAllCharacters();

        buttonPlayer4_3_Character_3.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_3, true);
        NGUITools.SetActive(fadePlayer4_3_Character_3, false);
        
        Player4_3_Character = 3;

        changeCharacter(3, 3);
    }
    
    public void Player4_3_Character_4() {
        Player4_3_EnableAllCharacters();

        buttonPlayer4_3_Character_4.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_3_Character_4, true);
        NGUITools.SetActive(fadePlayer4_3_Character_4, false);
        
        Player4_3_Character = 4;

        changeCharacter(3, 4);
    }
    
    public void player4_3_Ready() {
        if (!player3Ready) {
            ActiveAnimation.Play(PanelCharacterSelectionPlayer4_3.animation, "characterSelectionShowP4_3", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            player3Ready = true;
            
            checkIfAllPlayersReady();
        }
    }
    
    public void Player4_4_Character_1() {
        Player4_4_EnableAllCharacters();

        buttonPlayer4_4_Character_1.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_1, true);
        NGUITools.SetActive(fadePlayer4_4_Character_1, false);
        
        Player4_4_Character = 1;

        changeCharacter(4, 1);
    }
    
    public void Player4_4_Character_2() {
        Player4_4_EnableAllCharacters();

        buttonPlayer4_4_Character_2.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_2, true);
        NGUITools.SetActive(fadePlayer4_4_Character_2, false);
        
        Player4_4_Character = 2;

        changeCharacter(4, 2);
    }
    
    public void Player4_4_Character_3() {
        Player4_4_EnableAllCharacters();

        buttonPlayer4_4_Character_3.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_3, true);
        NGUITools.SetActive(fadePlayer4_4_Character_3, false);
        
        Player4_4_Character = 3;

        changeCharacter(4, 3);
    }
    
    public void Player4_4_Character_4() {
        Player4_4_EnableAllCharacters();

        buttonPlayer4_4_Character_4.isEnabled = false;
        NGUITools.SetActive(checkmarkPlayer4_4_Character_4, true);
        NGUITools.SetActive(fadePlayer4_4_Character_4, false);
        
        Player4_4_Character = 4;

        changeCharacter(4, 4);
    }
    
    public void player4_4_Ready() {
        if (!player4Ready) {
            ActiveAnimation.Play(PanelCharacterSelectionPlayer4_4.animation, "characterSelectionShowP4_4", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            player4Ready = true;
            
            checkIfAllPlayersReady();
        }
    }
    
    /// <summary>
    /// Adds points to a seat and shows the total with at least five digits: 1234 shows as '01234'
    /// and 123456 stays '123456'. It then recomputes the leader. A seat leads only when strictly
    /// ahead of every other seat in play, and any shared top score sets currentLeader to 0 and
    /// removes all highlighting. Effects are touched only when the leader changes. A seat number
    /// outside 1 to 4 adds nothing, but the leader check still runs.
    /// </summary>
    public void increaseScore(int player, float addScore) {
        switch (player) {
            case 1:
                Player1_Score += addScore;
                // Seats 1 and 2 write to the label of whichever layout is active; seats 3 and 4
                // exist only in the quadrant layout.
                if (players == 2) {
                    Player2_1_Score_Label.text = Player1_Score.ToString("00000");
                } else {
                    Player4_1_Score_Label.text = Player1_Score.ToString("00000");
                }
                break;
            case 2:
                Player2_Score += addScore;
                if (players == 2) {
                    Player2_2_Score_Label.text = Player2_Score.ToString("00000");
                } else {
                    Player4_2_Score_Label.text = Player2_Score.ToString("00000");
                }
                break;
            case 3:
                Player3_Score += addScore;
                Player4_3_Score_Label.text = Player3_Score.ToString("00000");
                break;
            case 4:
                Player4_Score += addScore;
                Player4_4_Score_Label.text = Player4_Score.ToString("00000");
                break;
        }

        if (players == 2) {
            if (Player1_Score > Player2_Score) {
                if (currentLeader != 1) {
                    currentLeader = 1;

                    // The old leader's particles stop before the new leader's label and particles
                    // start, so one leader effect plays at a time.
                    StopAllLeaderEffects();
                    Player2_1_Score_Label.color = colorLeader;
                    Player2_1_Score_Label_Tween.Reset();
                    Player2_1_Score_Label_Tween.enabled = true;
                    Player2_1_FX_Leader.particleSystem.Clear(true);
                    Player2_1_FX_Leader.SetActive(true);
                    Player2_1_FX_Leader.particleSystem.Play(true);
                    Player2_2_Score_Label.color = Color.white;
                    Player2_2_Score_Label_Tween.enabled = false;
                    Player2_2_Score_Label.MakePixelPerfect();
                }
            } else if (Player2_Score > Player1_Score) {
                if (currentLeader != 2) {
                    currentLeader = 2;

                    StopAllLeaderEffects();
                    Player2_2_Score_Label.color = colorLeader;
                    Player2_2_Score_Label_Tween.Reset();
                    Player2_2_Score_Label_Tween.enabled = true;
                    Player2_2_FX_Leader.particleSystem.Clear(true);
                    Player2_2_FX_Leader.SetActive(true);
                    Player2_2_FX_Leader.particleSystem.Play(true);
                    Player2_1_Score_Label.color = Color.white;
                    Player2_1_Score_Label_Tween.enabled = false;
                    Player2_1_Score_Label.MakePixelPerfect();
                }
            } else {
                // Equal scores mean nobody leads; labels return to white at native size.
                if (currentLeader != 0) {
                    currentLeader = 0;
                    
                    StopAllLeaderEffects();

                    Player2_1_Score_Label.color = Color.white;
                    Player2_1_Score_Label_Tween.enabled = false;
                    Player2_2_Score_Label.color = Color.white;
                    Player2_2_Score_Label_Tween.enabled = false;

                    Player2_1_Score_Label.MakePixelPerfect();
                    Player2_2_Score_Label.MakePixelPerfect();
                }
            }
        } else if (players >= 3) {
            // With 3 players the fourth seat is not compared, so its score cannot affect the
            // leader.
            if ((players == 3 && Player1_Score > Player2_Score && Player1_Score > Player3_Score) ||
                (players == 4 && Player1_Score > Player2_Score && Player1_Score > Player3_Score && Player1_Score > Player4_Score)) {
                if (currentLeader != 1) {
                    currentLeader = 1;

                    StopAllLeaderEffects();
                    Player4_1_Score_Label.color = colorLeader;
                    Player4_1_Score_Label_Tween.Reset();
                    Player4_1_Score_Label_Tween.enabled = true;
                    Player4_1_FX_Leader.particleSystem.Clear(true);
                    Player4_1_FX_Leader.SetActive(true);
                    Player4_1_FX_Leader.particleSystem.Play(true);
                    Player4_2_Score_Label.color = Color.white;
                    Player4_2_Score_Label_Tween.enabled = false;
                    Player4_2_Score_Label.MakePixelPerfect();
                    Player4_3_Score_Label.color = Color.white;
                    Player4_3_Score_Label_Tween.enabled = false;
                    Player4_3_Score_Label.MakePixelPerfect();
                    if (players == 4) {
                        Player4_4_Score_Label.color = Color.white;
                        Player4_4_Score_Label_Tween.enabled = false;
                        Player4_4_Score_Label.MakePixelPerfect();
                    }
                }
            } else if ((players == 3 && Player2_Score > Player1_Score && Player2_Score > Player3_Score) ||
                       (players == 4 && Player2_Score > Player1_Score && Player2_Score > Player3_Score && Player2_Score > Player4_Score)) {
                if (currentLeader != 2) {
                    currentLeader = 2;

                    StopAllLeaderEffects();
                    Player4_2_Score_Label.color = colorLeader;
                    Player4_2_Score_Label_Tween.Reset();
                    Player4_2_Score_Label_Tween.enabled = true;
                    Player4_2_FX_Leader.particleSystem.Clear(true);
                    Player4_2_FX_Leader.SetActive(true);
                    Player4_2_FX_Leader.particleSystem.Play(true);
                    Player4_1_Score_Label.color = Color.white;
                    Player4_1_Score_Label_Tween.enabled = false;
                    Player4_1_Score_Label.MakePixelPerfect();
                    Player4_3_Score_Label.color = Color.white;
                    Player4_3_Score_Label_Tween.enabled = false;
                    Player4_3_Score_Label.MakePixelPerfect();
                    if (players == 4) {
                        Player4_4_Score_Label.color = Color.white;
                        Player4_4_Score_Label_Tween.enabled = false;
                        Player4_4_Score_Label.MakePixelPerfect();
                    }
                }
            } else if ((players == 3 && Player3_Score > Player1_Score && Player3_Score > Player2_Score) ||
                       (players == 4 && Player3_Score > Player1_Score && Player3_Score > Player2_Score && Player3_Score > Player4_Score)) {
                if (currentLeader != 3) {
                    currentLeader = 3;

                    StopAllLeaderEffects();
                    Player4_3_Score_Label.color = colorLeader;
                    Player4_3_Score_Label_Tween.Reset();
                    Player4_3_Score_Label_Tween.enabled = true;
                    Player4_3_FX_Leader.particleSystem.Clear(true);
                    Player4_3_FX_Leader.SetActive(true);
                    Player4_3_FX_Leader.particleSystem.Play(true);
                    Player4_1_Score_Label.color = Color.white;
                    Player4_1_Score_Label_Tween.enabled = false;
                    Player4_1_Score_Label.MakePixelPerfect();
                    Player4_2_Score_Label.color = Color.white;
                    Player4_2_Score_Label_Tween.enabled = false;
                    Player4_2_Score_Label.MakePixelPerfect();
                    if (players == 4) {
                        Player4_4_Score_Label.color = Color.white;
                        Player4_4_Score_Label_Tween.enabled = false;
                        Player4_4_Score_Label.MakePixelPerfect();
                    }
                }
            } else if (players == 4 && Player4_Score > Player1_Score && Player4_Score > Player2_Score && Player4_Score > Player3_Score) {
                if (currentLeader != 4) {
                    currentLeader = 4;

                    StopAllLeaderEffects();
                    Player4_4_Score_Label.color = colorLeader;
                    Player4_4_Score_Label_Tween.Reset();
                    Player4_4_Score_Label_Tween.enabled = true;
                    Player4_4_FX_Leader.particleSystem.Clear(true);
                    Player4_4_FX_Leader.SetActive(true);
                    Player4_4_FX_Leader.particleSystem.Play(true);
                    Player4_1_Score_Label.color = Color.white;
                    Player4_1_Score_Label_Tween.enabled = false;
                    Player4_1_Score_Label.MakePixelPerfect();
                    Player4_2_Score_Label.color = Color.white;
                    Player4_2_Score_Label_Tween.enabled = false;
                    Player4_2_Score_Label.MakePixelPerfect();
                    Player4_3_Score_Label.color = Color.white;
                    Player4_3_Score_Label_Tween.enabled = false;
                    Player4_3_Score_Label.MakePixelPerfect();
                }
            } else {
                if (currentLeader != 0) {
                    currentLeader = 0;
                    
                    StopAllLeaderEffects();

                    Player4_1_Score_Label.color = Color.white;
                    Player4_1_Score_Label_Tween.enabled = false;
                    Player4_1_Score_Label.MakePixelPerfect();
                    Player4_2_Score_Label.color = Color.white;
                    Player4_2_Score_Label_Tween.enabled = false;
                    Player4_2_Score_Label.MakePixelPerfect();
                    Player4_3_Score_Label.color = Color.white;
                    Player4_3_Score_Label_Tween.enabled = false;
                    Player4_3_Score_Label.MakePixelPerfect();
                    Player4_4_Score_Label.color = Color.white;
                    Player4_4_Score_Label_Tween.enabled = false;
                    Player4_4_Score_Label.MakePixelPerfect();
                }
            }
        }
    }
    
    /// <summary>
    /// Each leader effect is stopped, cleared of live particles and deactivated; the fourth is
    /// skipped in a 3-player match, where its quadrant is covered.
    /// </summary>
    private void StopAllLeaderEffects() {
        if (players == 2) {
            Player2_1_FX_Leader.particleSystem.Stop();
            Player2_1_FX_Leader.particleSystem.Clear(true);
            Player2_1_FX_Leader.SetActive(false);
            
            Player2_2_FX_Leader.particleSystem.Stop();
            Player2_2_FX_Leader.particleSystem.Clear(true);
            Player2_2_FX_Leader.SetActive(false);
        } else if (players >= 3) {
            Player4_1_FX_Leader.particleSystem.Stop();
            Player4_1_FX_Leader.particleSystem.Clear(true);
            Player4_1_FX_Leader.SetActive(false);
            
            Player4_2_FX_Leader.particleSystem.Stop();
            Player4_2_FX_Leader.particleSystem.Clear(true);
            Player4_2_FX_Leader.SetActive(false);
            
            Player4_3_FX_Leader.particleSystem.Stop();
            Player4_3_FX_Leader.particleSystem.Clear(true);
            Player4_3_FX_Leader.SetActive(false);
            
            if (players == 4) {
                Player4_4_FX_Leader.particleSystem.Stop();
                Player4_4_FX_Leader.particleSystem.Clear(true);
                Player4_4_FX_Leader.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Builds a fresh 8x8 board into tileValues, row by row from y 0 and left to right within a
    /// row, and resets the bonus count. A normal tile (below 20) is redrawn while it would make
    /// three equal in a row with the two cells to its left, or in a column with the two cells below
    /// it, so the board starts without such runs. Bonus tiles 20 and 30 are exempt. If (0,3) and
    /// (1,3) are both 5, a 5 drawn for (2,3) is replaced.
    /// </summary>
    private void initTiles() {
        int px = 8;
        int py = 8;
        int[,] tiles = new int[px, py];
        tileValues = tiles;
        
        int randomTile = 0;
        currentBonusTiles = 0;
        
        for (int y = 0; y < py; y++) {
            for (int x = 0; x < px; x++) {
                randomTile = GetRandomTile();

                // The 2x2 corner where x and y are both below 2 has no cell two steps back in
                // either direction, so it is not checked.
                if (y >= 2 || x >= 2) {
                    if (randomTile < 20) {
                        bool okToGo = false;
                        while (!okToGo) {
                            if ((x >= 2 && tileValues[x - 2, y] == randomTile && tileValues[x - 1, y] == randomTile) ||
                                (y >= 2 && tileValues[x, y - 2] == randomTile && tileValues[x, y - 1] == randomTile)) {
                                // three in a row, pick a different one
                                randomTile = GetRandomTile();
                                // Rejections apply only to normal first draws, so they do not
                                // alter currentBonusTiles; a redraw that yields a bonus tile is
                                // counted by GetRandomTile.
                                okToGo = false;
                            } else {
                                okToGo = true;
                            }
                        }
                    }
                }
                
                tileValues[x, y] = randomTile;
            }
        }
    }
    
    /// <summary>
    /// With bonus tiles on, a weighted draw over tileProbabilities gives a normal tile about 98
    /// percent of the time and a 20 or a 30 about 1 percent each. A normal tile is 1 to 7, since
    /// Random.Range's upper bound of 8 is exclusive for integers. With bonus tiles off, only normal
    /// tiles are drawn.
    /// </summary>
    private int GetRandomTile() {
        int result = 0;

        if (bonusMarblesActive) {
            switch (RandomNumber(tileProbabilities)) {
                case 0 :
                    result = UnityEngine.Random.Range(1, 8);
                    break;
                case 1 :
                    result = 20;
                    break;
                case 2 :
                    result = 30;
                    break;
            }

            // Only bonus results count against maxBonusTiles. Once the cap is reached, a bonus
            // draw is replaced by a normal tile, so a board has at most five bonus tiles from
            // first draws.
            if (result == 20 || result == 30) {
                if (currentBonusTiles >= maxBonusTiles) {
                    result = UnityEngine.Random.Range(1, 8);
                } else {
                    currentBonusTiles++;
                }
            }
        } else {
            result = UnityEngine.Random.Range(1, 8);
        }
        
        return result;
    }

    /// <summary>
    /// Fades the black cover from opaque to transparent at scene start. The tween's completion
    /// calls blackTransitionFadeInDone, which disables the panel and marks its widgets static.
    /// </summary>
    public void blackTransitionFadeIn() {
        blackTransition.GetComponent<TweenColor>().from = GlobalVars.COLOR_FULL;
        blackTransition.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackTransition.GetComponent<TweenColor>().callWhenFinished = "blackTransitionFadeInDone";
        blackTransition.GetComponent<TweenColor>().enabled = true;
        blackTransition.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKTRANSITIONFADE;
        // Reset comes after the from, to and duration values are set, so the tween starts from the
        // new from-color rather than where its previous run stopped.
        blackTransition.GetComponent<TweenColor>().Reset();
        NGUITools.SetActive(blackTransition, true);
        blackTransition.GetComponent<TweenColor>().Play(true);
    }
    
    public void blackTransitionFadeInDone() {
        NGUITools.SetActive(PanelBlackTransition, false);
        PanelBlackTransition.GetComponent<UIPanel>().widgetsAreStatic = true;
    }
    
    /// <summary>
    /// Reverse fade to opaque. The panel is re-enabled and made non-static first, because
    /// blackTransitionFadeInDone left it disabled. Completion calls blackTransitionFadeOutDone.
    /// </summary>
    public void blackTransitionFadeOut() {
        PanelBlackTransition.GetComponent<UIPanel>().widgetsAreStatic = false;
        NGUITools.SetActive(PanelBlackTransition, true);
        blackTransition.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackTransition.GetComponent<TweenColor>().to = GlobalVars.COLOR_FULL;
        blackTransition.GetComponent<TweenColor>().callWhenFinished = "blackTransitionFadeOutDone";
        blackTransition.GetComponent<TweenColor>().enabled = true;
        blackTransition.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKTRANSITIONFADE;
        blackTransition.GetComponent<TweenColor>().Reset();
        blackTransition.GetComponent<TweenColor>().Play(true);
    }
    
    /// <summary>
    /// Scene change once the screen is fully black: 'MultiplayerNew' after a restart confirmation,
    /// otherwise 'MainMenuNew'. restartScene is cleared before the reload.
    /// </summary>
    public void blackTransitionFadeOutDone() {
        System.GC.Collect();

        if (restartScene) {
            restartScene = false;
            Application.LoadLevel("MultiplayerNew");
        } else {
            Application.LoadLevel("MainMenuNew");
        }
    }

    /// <summary>
    /// Dims to the COLOR_TRANSPARENT_80 color over UI_TIME_BLACKFADE and calls the method named by
    /// action when done. pauseClicked passes 'pauseFaded', which marks the panel static once the
    /// dim color is reached.
    /// </summary>
    public void blackWindowsFadeIn(string action) {
        NGUITools.SetActive(PanelBlackWindows, true);
        PanelBlackWindows.GetComponent<UIPanel>().widgetsAreStatic = false;
        blackWindows.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackWindows.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_80;
        blackWindows.GetComponent<TweenColor>().callWhenFinished = action;
        blackWindows.GetComponent<TweenColor>().enabled = true;
        blackWindows.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKFADE;
        blackWindows.GetComponent<TweenColor>().Reset();
        blackWindows.SetActive(true);
        blackWindows.GetComponent<TweenColor>().Play(true);
    }
    
    private void pauseFaded() {
        PanelBlackWindows.GetComponent<UIPanel>().widgetsAreStatic = true;
    }
    
    /// <summary>
    /// Fades the dim layer back to transparent. Its completion calls blackWindowsFadeOutDone, which
    /// chooses the next step from gameState.
    /// </summary>
    public void blackWindowsFadeOut() {
        PanelBlackWindows.GetComponent<UIPanel>().widgetsAreStatic = false;
        blackWindows.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_80;
        blackWindows.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackWindows.GetComponent<TweenColor>().callWhenFinished = "blackWindowsFadeOutDone";
        blackWindows.GetComponent<TweenColor>().enabled = true;
        blackWindows.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKFADE;
        blackWindows.GetComponent<TweenColor>().Reset();
        blackWindows.SetActive(true);
        blackWindows.GetComponent<TweenColor>().Play(true);
    }
    
    /// <summary>
    /// Shared end of two flows. After a resume (gameState 2) it calls unPause. Otherwise, as after
    /// playClicked, it slides in the character selection panels for the seats in play, with the top
    /// 2-player panel using its upside-down variant.
    /// </summary>
    private void blackWindowsFadeOutDone() {
        NGUITools.SetActive(PanelBlackWindows, false);
        PanelBlackWindows.GetComponent<UIPanel>().widgetsAreStatic = true;

        if (gameState == 2) {
            unPause();
        } else {
            if (players == 2) {
                ActiveAnimation.Play(PanelCharacterSelectionPlayer2_1.animation, "characterSelectionShow", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
                ActiveAnimation.Play(PanelCharacterSelectionPlayer2_2.animation, "characterSelectionUpsideShow", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
            } else if (players >= 3) {
                ActiveAnimation.Play(PanelCharacterSelectionPlayer4_1.animation, "characterSelectionShowP4_1", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
                ActiveAnimation.Play(PanelCharacterSelectionPlayer4_2.animation, "characterSelectionShowP4_2", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
                ActiveAnimation.Play(PanelCharacterSelectionPlayer4_3.animation, "characterSelectionShowP4_3", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);

                if (players == 4) {
                    ActiveAnimation.Play(PanelCharacterSelectionPlayer4_4.animation, "characterSelectionShowP4_4", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
                }
            }
        }
    }

    /// <summary>
    /// Same dimming scheme on the popup's own layer. The pause handlers pass 'popupFaded', and
    /// exitNoClicked's fade-out passes 'ClosePopupExit'.
    /// </summary>
    public void blackPopupFadeIn(string action) {
        NGUITools.SetActive(PanelBlackPopup, true);
        PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = false;
        blackPopup.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackPopup.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_80;
        blackPopup.GetComponent<TweenColor>().callWhenFinished = action;
        blackPopup.GetComponent<TweenColor>().enabled = true;
        blackPopup.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKFADE;
        blackPopup.GetComponent<TweenColor>().Reset();
        blackPopup.SetActive(true);
        blackPopup.GetComponent<TweenColor>().Play(true);
    }
    
    private void popupFaded() {
        PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
    }
    
    public void blackPopupFadeOut(string action) {
        PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = false;
        blackPopup.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_80;
        blackPopup.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackPopup.GetComponent<TweenColor>().callWhenFinished = action;
        blackPopup.GetComponent<TweenColor>().enabled = true;
        blackPopup.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKFADE;
        blackPopup.GetComponent<TweenColor>().Reset();
        blackPopup.SetActive(true);
        blackPopup.GetComponent<TweenColor>().Play(true);
    }

    /// <summary>
    /// Weighted index pick. A uniform value is scaled by the total weight and walked through the
    /// weights, subtracting each one until what is left falls below the current weight. With
    /// weights 0.98, 0.01 and 0.01, a scaled value of 0.985 passes index 0, leaves 0.005 and
    /// returns 1. Random.value can be exactly 1, which walks past every weight, and the final
    /// return maps that case to the last index. The weights need not sum to 1.
    /// </summary>
    private int RandomNumber(float[] probabilityValues) {
        float totalIncidence = 0;
        for(int i = 0; i < probabilityValues.Length; i++) {
            totalIncidence += probabilityValues[i];
        }

        float result = UnityEngine.Random.value * totalIncidence;

        for (int i = 0; i < probabilityValues.Length; i++) 
        {
            if (result < probabilityValues[i]) 
            {
                return i;
            }

            result -= probabilityValues[i];
        }

        return probabilityValues.Length - 1;
    }
}
