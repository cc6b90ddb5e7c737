/*
 * Runs the single-player scene's menus, windows and scene transitions. It slides the shop,
 * statistics, missions, boosts and pause panels in and out with NGUI animations behind fading
 * black overlays, and builds the Facebook leaderboard from the server or from a built-in table. It
 * also counts up score and gems after each game and rotates the magician characters during play.
 * Most menu actions share the animatingMenus flag: a click handler sets it, and the coroutine or
 * fade callback that finishes the animation clears it, so clicks made during an animation are
 * ignored. Network and leaderboard coroutines recheck gameIsStarting and gameState after every
 * wait and stop once a game begins. Several steps are chained by method names passed as strings to
 * TweenColor.callWhenFinished, LeanTween's onComplete and StartCoroutine/StopCoroutine, so
 * renaming those methods silently breaks the chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AnimationsSinglePlayer : MonoBehaviour
{
	//obj references
	public GameObject Camera2DToolkit;
	public tk2dCamera _scriptCamera2DToolkit;
	public GameObject Missions;
	public GameObject BoostItemManager;
	public GameObject ShopItemManager;
	public GameObject Level;
	/// <summary>
	/// Component references resolved in Awake. The handlers below dereference them without null
	/// checks, so the referenced GameObjects must carry these components before any click or
	/// callback arrives.
	/// </summary>
	private BoostItemHandler _scriptBoostItemHandler;
	private MissionManager _scriptMissionManager;
	private ShopItemManager _scriptShopItemManager;
	private GameAreaSinglePlayer _scriptGameAreaSinglePlayer;
	private ServerHandler _scriptServerHandler;
	private Tutorial _scriptTutorial;
	private LevelManager _scriptLevelManager;
	private AdScript _scriptAdScript;
	
	//Positions
	private Vector3 panelShop1pos = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// Resting positions captured in Awake before any slide animation moves the panels. The shop
	/// pages use localPosition, while PanelBoostsPos is a world position that is later reused for
	/// both PanelBoosts and PanelFirst when the game starts and ends.
	/// </summary>
	private Vector3 panelShop2pos = new Vector3(0f, 0f, 0f);
	private Vector3 PanelBoostsPos = new Vector3(0f, 0f, 0f);
	
	//restart scene when target
	private bool restartScene;
	
	//Windows
	public GameObject PanelMissions;
	public GameObject PanelFirst;
	public GameObject PanelBoosts;
	public GameObject PanelShop;
	public GameObject panelShop1;
	public GameObject panelShop2;
	public GameObject PanelStatistics;
	public GameObject PanelPause;
	public GameObject PanelTutorial;
	
	//GameEnd
	public GameObject GroupStatsGameEnd;
	public GameObject GameEndScoreGroup;
	public GameObject GameEndScore;
	public UILabel txtGameEndScore;
	public GameObject GameEndGems;
	public UILabel txtGameEndGems;
	public UILocalize txtGameEndTitle;
	public GameObject txtGameEndTitleScore;
	public GameObject spriteGameEndGems;
	public GameObject spriteGameEndGemsDoubler;
	public ParticleSystem gameEndFxDoubler;
	
	//Facebook
	public GameObject gridFacebookFriends;
	/// <summary>
	/// Pool of leaderboard row objects, created in Awake from facebookFriendPrefab with a size
	/// argument of 20. updateLeaderboard takes rows with Get and clearLeaderboard hands them back,
	/// so rows keep their old button state and colours and must be reset on every reuse.
	/// </summary>
	public IPool<GameObject> leaderboardPlayers;
	public GameObject facebookFriendPrefab;
	public GameObject facebookConnectGO;
	
	//rivals
	public GameObject GroupTopRightUI;
	public GameObject rival;
	public GameObject rivalThumbnail;
	public GameObject rivalScore;
	/// <summary>
	/// True while the rival badge slides out and back in. rivalBeaten ignores further calls until
	/// animRivalFadeInComplete clears it, so two quick rival wins move playerRanking down only once
	/// per slide.
	/// </summary>
	private bool rivalAnimating = false;
	
	//middle
	public GameObject panelFacebookFriends;
	public GameObject groupFacebookWaiting;
	
	//topbar
	public GameObject PanelGemsTopRight;
	public GameObject GemsTopRight;
	public UILabel txtGems;
	
	public GameObject PanelMagicPointsTopLeft;
	public UIButton SliderButton;
	public UISlider SliderMagicPoints;
	public UILabel txtMagicPoints;
	public UILabel txtCurrentLevel;
	
	//buy more time
	public GameObject PanelBuyMoreTime;
	public GameObject GroupBuyMoreTime;
	public UISlider SliderMoreTime;
	public UILabel labelMoreTimePrice;
	public UIButton buttonBuyMoreTime;
	
	//Character level up images
	public GameObject groupCharacterCurrent;
	public GameObject groupCharacterNext;
	public GameObject spriteMagicianNext;
	
	//Character switching at level up
	private int[] characterOrder;
	
	//Background
	public GameObject BlackFullScreen;
	/// <summary>
	/// Full-screen black sprite whose alpha backgroundFadeColor drives between 0 and 1 while the
	/// magician changes; initTopbar resets it to fully transparent.
	/// </summary>
	public tk2dTiledSprite _spriteBlackFullScreen;
	
	//Magician backgrounds
	public GameObject magicianBackground;
	/// <summary>
	/// Cached tk2dSprite of magicianBackground; its sprite name is set to "bg" followed by the
	/// current character index, for example "bg2".
	/// </summary>
	private tk2dSprite magicianBackgroundSprite;
	
	//creatures
	public GameObject magician0group;
	public GameObject magician1group;
	public GameObject magician2group;
	public GameObject magician3group;
	
	public GameObject magician0character;
	public GameObject magician1character;
	public GameObject magician2character;
	public GameObject magician3character;
	
	public GameObject magician0sidekick;
	public GameObject magician1sidekick;
	public GameObject magician2sidekick;
	public GameObject magician3sidekick;
	
	public GameObject[] magician0items;
	public GameObject[] magician1items;
	public GameObject[] magician2items;
	public GameObject[] magician3items;
	
	//profile photo's
	public Texture2D playerProfilePhoto;
	/// <summary>
	/// Indexed by HighScore.magician for rows of the built-in leaderboard, so it needs an entry for
	/// every magician index used in that table (0 to 8 as written below).
	/// </summary>
	public Texture2D[] characterProfilePhotos;
	
	//facebook highscore photo caches
	public Hashtable facebookProfilePhotos;
	/// <summary>
	/// The four caches are created in Start and keyed by Facebook id. Photos and first names
	/// survive leaderboard rebuilds, while the GameObject and label maps point at the rows of the
	/// latest build so a picture that downloads later can still be placed in its row.
	/// </summary>
	public Hashtable facebookProfileFirstNames;
	public Hashtable facebookProfilePhotoGameobjects;
	public Hashtable facebookProfileLabelGameobjects;
	
	//Character multipliers
	public int[] characterMultipliers;
	
	//Popup
	public bool popupExitOpened = false;
	public GameObject popupExit;
	public GameObject popupMessage;
	
	//Black backgrounds 
	public GameObject PanelBlackTransition;
	public GameObject blackTransition;
	public GameObject PanelBlackPopup;
	public GameObject blackPopup;
	public GameObject PanelBlackAbovePopup;
	public GameObject PanelBlackWindows;
	public GameObject blackWindows;
	
	//BUTTONS
	//general
	public UIButton buttonAddGems;
	public UIButton buttonProgressBar;
	public UIButton buttonShopToPage1;
	public UIButton buttonShopToPage2;
	public GameObject buttonHome;
	public GameObject buttonBack;
	public GameObject buttonMissions;
	public GameObject buttonStats;
	public GameObject buttonNext;
	public GameObject buttonPlay;
	public GameObject buttonPlay2;
	public GameObject buttonPause;
	
	//boosts
	public UIButton buttonBigBoost1;
	public UIButton buttonBigBoost2;
	public UIButton buttonBoost1;
	public UIButton buttonBoost2;
	public UILabel boostPrice;
	
	//share
	public GameObject buttonShareFacebook;
	public GameObject buttonShareTwitter;
	public GameObject buttonShareGamecenter;
	public GameObject buttonConnectFacebook;
	
	public GameObject buttonGameEndShareEveryplay;
	public GameObject replayImage;
	public GameObject gameEndScreenShot;
	public GameObject txtReplay;
	public UILocalize localizeReplay;
	/// <summary>
	/// Checked and cleared on the next app resume in gameState 0, where it takes priority over the
	/// ad and sync branches.
	/// </summary>
	private bool gamecenterOpened;
	
	//pause
	public GameObject buttonPauseResume;
	public GameObject buttonPauseHome;
	public GameObject buttonPauseRestart;
	
	
	//profile stats
	public GameObject WindowStatisticsDraggableList;
	public GameObject txtProfileStats1;
	public GameObject txtProfileStats2;
	public GameObject txtProfileStats3;
	
	//ranking
	private int playerRanking = 0;
	
	//Scoretable stuff
	HighScore[] scoreTable;
	
	//UI logic
	private btnGeneral clickedButtonToDisable;
	public GameObject ingameGems;
	public GameObject ingameBoosts;
	
	/// <summary>
	/// 0 while the shop is closed, 1 when its first page is showing, 2 when its second page is
	/// showing; addGemsClicked uses 0 to decide between opening the shop and sliding back to page
	/// 1.
	/// </summary>
	public int currentShopPanel = 0;
	/// <summary>
	/// Set by click handlers before an animation starts and cleared by the coroutine or fade
	/// callback that ends it; every guarded handler returns without doing anything while it is
	/// true.
	/// </summary>
	public bool animatingMenus = false;
	/// <summary>
	/// True from EndGamePlay until the end-of-game counters finish or stopCalculations skips them;
	/// stopCalculations only acts while it is set.
	/// </summary>
	private bool animatingCalculations = false;
	/// <summary>
	/// Set by stopCalculations so the end-of-game coroutines, which check it after each wait, exit
	/// early; whichever coroutine sees it first resets it to false.
	/// </summary>
	public bool calculationsSkipped = false;
	/// <summary>
	/// Ads are only offered once this reaches 0 or below; after an ad is shown it is reset to
	/// GAMES_BETWEEN_ADS and saved under the ES2 key "ga", which Awake reads back.
	/// </summary>
	public int gamesBeforeAds = GlobalVars.GAMES_BETWEEN_ADS;
	/// <summary>
	/// Tell facebookDialogCompeletedEvent which analytics event to send when a dialog completes;
	/// each flag is cleared after its event is sent.
	/// </summary>
	private bool isFacebookBragging = false;
	private bool isFacebookInviting = false;
	
	//character stuff
	private int currentCharacterIndex = -1;
	/// <summary>
	/// Index of the magician on screen, taken from characterOrder; -1 until initTopbar runs.
	/// </summary>
	public int currentCharacter = -1;
	
	//vars
	public GameObject PanelConnecting;
	public	UILocalize labelConnecting;
	/// <summary>
	/// True from facebookConnectClicked until the login fails or serverInitUser finishes. The
	/// Facebook session and login-failed events do nothing unless it is set, and OnApplicationPause
	/// skips its work while it is set.
	/// </summary>
	private bool loggingIn = false;
	/// <summary>
	/// True while serverInitUser is running; the end-of-game code will neither show an ad nor start
	/// another sync while it is set.
	/// </summary>
	private bool connectingToServer = false;
	
	//replay
	private string EveryplayThumbnailPath = String.Empty;
	
	//BuyMoreTimeSlider
	private int timeBuyMoreSlider = 3;
	/// <summary>
	/// LeanTween id of the running buy-more-time countdown, which lasts timeBuyMoreSlider (3)
	/// seconds; both close paths cancel it by this id so endBuyMoreTime does not fire a second
	/// time.
	/// </summary>
	private int tweenBuyMoreTimeSlider = 0;
	
	/// <summary>
	/// When set, EndGamePlay clears the selected boosts even if generalRenewAmulets is not 0, then
	/// resets the flag.
	/// </summary>
	public bool resetBoostsAfterGameEnds = false;
	/// <summary>
	/// Which window is showing: 0 first panel, 1 boosts, 2 statistics, 3 missions, 4 shop page one,
	/// 5 shop page two, as assigned when each open or close animation finishes.
	/// </summary>
	public int currentView = 0;
	
	/// <summary>
	/// True from StartGamePlay until the game actually starts. Every leaderboard coroutine and
	/// picture callback checks it and stops, because the leaderboard rows are being cleared and
	/// returned to the pool.
	/// </summary>
	private bool gameIsStarting = false;
	
	/// <summary>
	/// While false, tweetScore and tweetLevelUp post the status directly; while true they only send
	/// the analytics event.
	/// </summary>
	public bool canUseTweetSheet = false;
	
	/// <summary>
	/// Subscribes to the Twitter, Facebook and Everyplay plugin events; OnDisable removes exactly
	/// the same handlers so a disabled or destroyed object receives no plugin callbacks.
	/// </summary>
	void OnEnable()
	{
		TwitterManager.loginSucceededEvent += twitterLoginSucceeded;
		TwitterManager.loginFailedEvent += twitterLoginFailed;
		TwitterManager.requestDidFinishEvent += twitterPostSucceeded;
		TwitterManager.requestDidFailEvent += twitterPostFailed;
		TwitterManager.tweetSheetCompletedEvent += twitterTweetSheetCompletedEvent;
	
		//Facebook
		FacebookManager.sessionOpenedEvent += facebookSessionOpenedEvent;
		FacebookManager.loginFailedEvent += facebookLoginFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent += facebookDialogCompeletedEvent;
		FacebookManager.dialogFailedEvent += facebookDialogFailedEvent;
		
		//Everyplay
		Everyplay.SharedInstance.ThumbnailReadyAtFilePath += EveryplayThumbnailReady;
	}       

	/// <summary>
	/// Mirrors OnEnable. The Everyplay handler is only removed when the shared instance test
	/// passes, so a shutdown where that instance is already gone does not dereference it.
	/// </summary>
	void OnDisable()
	{
		TwitterManager.loginSucceededEvent -= twitterLoginSucceeded;
		TwitterManager.loginFailedEvent -= twitterLoginFailed;
		TwitterManager.requestDidFinishEvent -= twitterPostSucceeded;
		TwitterManager.requestDidFailEvent -= twitterPostFailed;
		TwitterManager.tweetSheetCompletedEvent -= twitterTweetSheetCompletedEvent;
		
		//Facebook
		FacebookManager.sessionOpenedEvent -= facebookSessionOpenedEvent;
		FacebookManager.loginFailedEvent -= facebookLoginFailedEvent;
		FacebookManager.dialogCompletedWithUrlEvent -= facebookDialogCompeletedEvent;
		FacebookManager.dialogFailedEvent -= facebookDialogFailedEvent;
		
		//Everyplay
		if(Everyplay.SharedInstance)
		{
			Everyplay.SharedInstance.ThumbnailReadyAtFilePath -= EveryplayThumbnailReady;
		}
	}
	
	//Everyplay
	public void EveryplayThumbnailReady(string path)
	{
		EveryplayThumbnailPath = path;
	}
	
	/// <summary>
	/// Crops the Everyplay thumbnail to a centred square and shows it on gameEndScreenShot through
	/// a new material.
	/// </summary>
	public void EveryplayThumbnailSuccess(Texture2D screenshot)
	{
		// A new material is created on every call, so the UITexture always gets its own material
		// whose texture is replaced below.
		Material mapMaterial11 = new Material(Shader.Find("Unlit/Transparent Colored"));
		gameEndScreenShot.GetComponent<UITexture>().material = mapMaterial11;
				
		int maxSize = 0;
		int startPixel = 0;
		if(screenshot.height > screenshot.width)
		{
			maxSize = screenshot.width;
			// Takes the centred square whose side is the shorter dimension. For a 100x160
			// screenshot that gives a side of 100 and a start of 30, so rows 30 to 129 are copied.
			startPixel = (screenshot.height - maxSize) / 2;
		}
		else
		{
			maxSize = screenshot.height;
			startPixel = (screenshot.width - maxSize) / 2;
		}
		
		// GetPixels takes (x, y, width, height): startPixel is the y offset of a portrait
		// screenshot and the x offset of a square or landscape one.
		Color[] pixels2 = screenshot.height > screenshot.width ? screenshot.GetPixels(0, startPixel, maxSize, maxSize) : screenshot.GetPixels(startPixel, 0, maxSize, maxSize);
		// The new texture uses the crop's side length for both width and height, so the pixel
		// array from GetPixels fits it exactly; Apply uploads the copied pixels before the
		// material shows them.
		Texture2D playerImage = new Texture2D(maxSize, maxSize);
		playerImage.SetPixels(pixels2);
		playerImage.Apply();
		mapMaterial11.mainTexture = playerImage;
	}
	
	public void EveryplayThumbnailFailed(string error)
	{
		
	}
	
	public void twitterLoginSucceeded(string username)
	{
		// Login completion continues straight into tweetScore, so a successful login is followed
		// by a score post without a second tap.
		tweetScore();
	}
	
	public void twitterLoginFailed(string error)
	{
		
	}
	
	public void twitterPostSucceeded(object result)
	{
		// Marks the pending share button as done and forgets it, so a later post does not touch
		// the same button again.
		if(clickedButtonToDisable != null)
		{
			clickedButtonToDisable.disableAndShowCheckmark();
			clickedButtonToDisable = null;
		}
	}
	
	public void twitterTweetSheetCompletedEvent(bool didSucceed)
	{
	}
	
	public void twitterPostFailed(string error)
	{
	}
	
	/// <summary>
	/// Continues a login started by facebookConnectClicked. Session events that arrive while
	/// loggingIn is false are ignored.
	/// </summary>
	public void facebookSessionOpenedEvent()
	{
		if(loggingIn)
		{
			// Asks the Graph API for "me". On an error or an empty reply the waiting spinner and
			// connecting panel are hidden, an error popup is shown and loggingIn is cleared so the
			// user can try again.
			Facebook.instance.graphRequest("me", Prime31.HTTPVerb.GET, (string error, object obj ) => {
				if(error != null)
				{
					NGUITools.SetActive(PanelConnecting, false);
					AudioController.Play("notice");
					popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
					popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorWWW1", "txtErrorWWW2", error, false, false);
					
					NGUITools.SetActive(panelFacebookFriends, true);
					NGUITools.SetActive(groupFacebookWaiting, false);
					loggingIn = false;
				}
				else if (obj == null)
				{
					NGUITools.SetActive(PanelConnecting, false);
					AudioController.Play("notice");
					popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
					popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorWWW1", "txtErrorWWW2", "obj == null", false, false);
					
					NGUITools.SetActive(panelFacebookFriends, true);
					NGUITools.SetActive(groupFacebookWaiting, false);
					loggingIn = false;
				}
				else 
				{
					// The id from the "me" reply is registered with ServerHandler before
					// serverInitUser syncs the user; serverInitUser clears loggingIn when it ends.
					var dict = obj as Dictionary<string,object>;
					_scriptServerHandler.setFacebookId(dict["id"].ToString());
					StartCoroutine("serverInitUser");
				}
			});
		}
	}
	
	/// <summary>
	/// Reports the failed login, shows the error text from the plugin in a popup and restores the
	/// friends panel. Like the session event it only acts during a login started here.
	/// </summary>
	public void facebookLoginFailedEvent(Prime31.P31Error error)
	{
		if(loggingIn)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("FB_Connect_Failed", flurryParams);
			
			NGUITools.SetActive(PanelConnecting, false);
			AudioController.Play("notice");
			popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
			popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorWWW1", "txtErrorWWW3", error.ToString(), false, false);
			NGUITools.SetActive(panelFacebookFriends, true);
			NGUITools.SetActive(groupFacebookWaiting, false);
			loggingIn = false;
		}
	}
	
	/// <summary>
	/// Called for every completed Facebook dialog: share, level-up share, invite and brag all end
	/// here, and the two flags choose which extra analytics event to send.
	/// </summary>
	public void facebookDialogCompeletedEvent(string url)
	{
		if(clickedButtonToDisable != null)
		{
			clickedButtonToDisable.disableAndShowCheckmark();
			clickedButtonToDisable = null;
		}
		
		if(isFacebookBragging)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("FB_Brag", flurryParams);
			isFacebookBragging = false;
		}
		
		if(isFacebookInviting)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("FB_Invite", flurryParams);
			isFacebookInviting = false;
		}
	}
	
	public void facebookDialogFailedEvent(Prime31.P31Error error)
	{
	}
	
	//ON START
	public void Awake()
	{
		// Caches the components found on this GameObject and on the referenced manager objects;
		// every later method relies on these references.
		_scriptGameAreaSinglePlayer = gameObject.GetComponent<GameAreaSinglePlayer>();
		_scriptTutorial = gameObject.GetComponent<Tutorial>();
		_scriptBoostItemHandler = BoostItemManager.GetComponent<BoostItemHandler>();
		_scriptShopItemManager = ShopItemManager.GetComponent<ShopItemManager>();
		_scriptServerHandler = gameObject.GetComponent<ServerHandler>();
		_scriptMissionManager = Missions.GetComponent<MissionManager>();
		_scriptLevelManager = Level.GetComponent<LevelManager>();
		_scriptAdScript = transform.GetComponent<AdScript>();
		
		// Rows are created from facebookFriendPrefab; the second argument 20 goes to
		// GameObjectPool.
		leaderboardPlayers = new GameObjectPool(facebookFriendPrefab, 20);
		// Panel positions are captured before any animation runs, so they hold the layout
		// positions that later code restores.
		PanelBoostsPos = PanelBoosts.transform.position;
		panelShop1pos = panelShop1.transform.localPosition;
		panelShop2pos = panelShop2.transform.localPosition;
		
		magicianBackgroundSprite = magicianBackground.GetComponent<tk2dSprite>();
		
		// Persisted countdown to the next ad; a fresh install starts at GAMES_BETWEEN_ADS.
		gamesBeforeAds = ES2.Exists("ga") ? ES2.Load<int>("ga") : GlobalVars.GAMES_BETWEEN_ADS;
		// One multiplier per magician, loaded from "multiplier0", "multiplier1" and so on, with 0
		// for any missing key; initTopbar reloads the same values at each game start.
		characterMultipliers = new int[GlobalVars.GENERAL_MAGICIANS];
		for(int s=0;s<characterMultipliers.Length;s++)
		{
			characterMultipliers[s] = ES2.Exists("multiplier"+s) ? ES2.Load<int>("multiplier"+s) : 0;
		}
	}
	
	/// <summary>
	/// Sets the ad location, creates the Facebook caches, decides between the tutorial panel and
	/// the first panel, and starts a server sync when ServerHandler allows it. The caches only
	/// exist after Start, so no leaderboard code may run before it.
	/// </summary>
	void Start()
	{
		//ads init
		_scriptAdScript.setAdLocation("Singleplayer");
		
		//Init Facebook Cache
		facebookProfilePhotos = new Hashtable();
		facebookProfileFirstNames = new Hashtable();
		facebookProfilePhotoGameobjects = new Hashtable();
		facebookProfileLabelGameobjects = new Hashtable();
		
		// A player who has not finished the first tutorial sees only the tutorial panel; otherwise
		// the dark overlay and the first panel are shown.
		if(_scriptTutorial.tutorial1Complete == 0)
		{
			NGUITools.SetActive(PanelTutorial, true);
		}
		else
		{
			NGUITools.SetActive(PanelTutorial, false);
			
			NGUITools.SetActive(PanelBlackWindows, true);
			NGUITools.SetActive(PanelFirst, true);
		}
		
		//SERVER
		if(_scriptServerHandler.okToSync())
		{
			// The "Syncing" panel is shown only when a valid Facebook session is already
			// registered with the server; the sync itself starts in either case, and
			// serverInitUser hides the panel when done.
			if(_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
			{
				labelConnecting.key = "Syncing";
				labelConnecting.Localize();
				NGUITools.SetActive(PanelConnecting, true);
			}
			
			StartCoroutine("serverInitUser");
		}
	}
	
	/// <summary>
	/// Handles the app losing and regaining focus. Both branches are skipped while a Facebook login
	/// or an in-app purchase is in progress, so the focus changes those cause neither pause the
	/// game nor trigger a sync.
	/// </summary>
	void OnApplicationPause(bool status) 
	{ 
		if(!loggingIn && !_scriptShopItemManager.makingInAppPurchase)
		{
			if(status) //Lost focus
			{
				Dictionary<string, string> flurryParams = new Dictionary<string, string>();
				flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
				Plugin.sendFlurry("App_Focus_Lost", flurryParams);
				
				// Only gameState 1 or 6 leads to a pause; audio is paused first, then the game
				// area's own pause handling runs.
				if(_scriptGameAreaSinglePlayer.gameState == 1 || _scriptGameAreaSinglePlayer.gameState == 6)
				{
					AudioController.PauseAll(0f);
					_scriptGameAreaSinglePlayer.pauseClicked();
				}
			}
			else //Returned from lost focus
			{
				Dictionary<string, string> flurryParams = new Dictionary<string, string>();
				flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
				Plugin.sendFlurry("App_Focus_Received", flurryParams);
				
				// On returning in gameState 0 only the first matching case runs: a Game Center
				// return or an ad return just clears its flag, and only otherwise is a server sync
				// started.
				if(_scriptGameAreaSinglePlayer.gameState == 0)
				{
					if(gamecenterOpened)
					{	
						gamecenterOpened = false;
					}
					else if(_scriptAdScript.adOpened)
					{
						_scriptAdScript.adOpened = false;
					} 
					else if(_scriptServerHandler.okToSync())
					{
						if(_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
						{
							labelConnecting.key = "Syncing";
							labelConnecting.Localize();
							NGUITools.SetActive(PanelConnecting, true);
						}
						
						StartCoroutine("serverInitUser");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sends an analytics event with the player's level when the application quits.
	/// </summary>
	void OnApplicationQuit() 
	{ 
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		Plugin.sendFlurry("App_Quit", flurryParams);
	}
	
	/// <summary>
	/// Empties the leaderboard grid. Pooled rows are detached and returned to leaderboardPlayers,
	/// while the Facebook connect prompt is detached and hidden but not pooled, because
	/// updateLeaderboard reuses that single object.
	/// </summary>
	public void clearLeaderboard()
	{
		List<Transform> toRemove = new List<Transform>(gridFacebookFriends.transform.childCount);
		Transform connectGO = null;
		foreach (Transform child in gridFacebookFriends.transform) {
			// The connect prompt is recognised by its tag, not its name, because updateLeaderboard
			// renames it to fit the row order.
			if(child.transform.tag == "facebookConnectPrompt")
			{
				connectGO = child;
			}else{
				toRemove.Add (child);
			}
		}
		if(connectGO != null)
		{
			// Detaching the prompt from the grid keeps the following Reposition from leaving a gap
			// for it.
			connectGO.parent = null;
			connectGO.localPosition = Vector3.zero;
			NGUITools.SetActive(facebookConnectGO, false);
		}
		
		foreach (Transform child in toRemove) {
			child.parent = null;
			child.localPosition = Vector3.zero;
			leaderboardPlayers.Return(child.gameObject);
		}
		// Lays out whatever children remain so the empty grid has no stale spacing.
		gridFacebookFriends.GetComponent<UIGrid>().Reposition();
	}
	
	
	/// <summary>
	/// Rebuilds the leaderboard grid, either from the server table filled by
	/// GetLeaderboardsFromServer or from a built-in table of ten entries, then scrolls so the
	/// player's row is visible. It is started by name so StartGamePlay can stop it.
	/// </summary>
	private IEnumerator updateLeaderboard()
	{
		// The shared guard used throughout: do nothing once a game is starting or when gameState
		// is neither 0 nor 3; it is rechecked after each wait because the state can change while
		// the coroutine is suspended.
		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		}
		
		// Old rows go back to the pool before new ones are taken, so the pool is not drained by
		// repeated refreshes.
		clearLeaderboard();
		
		scoreTable = null;
		
		// The server leaderboard is used only with a valid Facebook session, a Facebook id
		// registered with the server, and both a Facebook id and a player id known; otherwise the
		// built-in table is used.
		if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer() && _scriptServerHandler.hasFacebookId() && _scriptServerHandler.hasPlayerId())
		{	
			NGUITools.SetActive(groupFacebookWaiting, true);
			NGUITools.SetActive(panelFacebookFriends, false);
			
			if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
			{
				yield break;
			} 
			
			// Waiting on the nested coroutine lets GetLeaderboardsFromServer fill scoreTable
			// before the rows are built; both are started by name so StartGamePlay can stop them.
			yield return StartCoroutine("waitForLeaderboardResponse");
			
			// A null server leaderboard means the request produced nothing, so the same built-in
			// table as the logged-out case is used. The player's entry has magician -1 and takes
			// the saved high score and current level.
			if(_scriptServerHandler.getLeaderBoard() == null)
			{
				//no leaderboard => offline, generate fake leaderboard
				scoreTable = new HighScore[] 
				{
					new HighScore(0, "Lisa",40000, string.Empty, 15),
					new HighScore(1, "Sakura",30000, string.Empty, 12),
					new HighScore(2, "Kayla", 20000, string.Empty, 11),
					new HighScore(3, "Peter", 15000, string.Empty, 10),
					new HighScore(4, "Ananya", 10000, string.Empty, 7),
					new HighScore(5, "Sofia", 7500, string.Empty, 6),
					new HighScore(6, "Elena", 5000, string.Empty, 5),
					new HighScore(7, "John", 2500, string.Empty, 3),
					new HighScore(8, "Matti", 1000, string.Empty, 2),
					new HighScore(-1, Localization.Localize("You"), _scriptGameAreaSinglePlayer.stats1PM2HighScore, string.Empty, _scriptLevelManager.generalLevel)
				};
			}
			
			// Checked again because waiting for the server may take long enough for a game to
			// start.
			if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
			{
				yield break;
			} 
			
			NGUITools.SetActive(groupFacebookWaiting, false);
			NGUITools.SetActive(panelFacebookFriends, true);
		} 
		else 
		{					
			// Not connected to Facebook: the friends panel is shown at once with the built-in
			// table.
			NGUITools.SetActive(groupFacebookWaiting, false);
			NGUITools.SetActive(panelFacebookFriends, true);
			
			//(not logged in) => display fake leaderboard, player not logged in
			scoreTable = new HighScore[] 
			{
				new HighScore(0, "Lisa",40000, string.Empty, 15),
				new HighScore(1, "Sakura",30000, string.Empty, 12),
				new HighScore(2, "Kayla", 20000, string.Empty, 11),
				new HighScore(3, "Peter", 15000, string.Empty, 10),
				new HighScore(4, "Ananya", 10000, string.Empty, 7),
				new HighScore(5, "Sofia", 7500, string.Empty, 6),
				new HighScore(6, "Elena", 5000, string.Empty, 5),
				new HighScore(7, "John", 2500, string.Empty, 3),
				new HighScore(8, "Matti", 1000, string.Empty, 2),
				new HighScore(-1, Localization.Localize("You"), _scriptGameAreaSinglePlayer.stats1PM2HighScore, string.Empty, _scriptLevelManager.generalLevel)
			};
		}
		
		// Default rank used until the player's row is found below; it equals the number of entries
		// in the built-in table.
		playerRanking = 10;
		
		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		} 
		
		// scoreTable can still be null here, for example when GetLeaderboardsFromServer exited
		// early, in which case no rows are built.
		if(scoreTable != null)
		{
			//Sort the score table before adding it
			Array.Sort(scoreTable,
				delegate(HighScore score1, HighScore score2) {
					return score2.score.CompareTo(score1.score);
				}
			);
			
			// listItemCount names the rows and counts the connect prompt as well; rank counts
			// leaderboard entries only, so the two differ once the prompt has been inserted.
			int listItemCount = 0;
			string itemName = string.Empty;
			int rank = 0;
			
			// Row tints: the first for other players, the other two for the player's own row
			// background and bottom line.
			Color backgroundTint = new Color((float)249/255, (float)203/255, (float)110/255, 1);
			Color backgroundTintPlayer = new Color((float)250/255, (float)234/255, (float)174/255, 1);
			Color backgroundTint2Player = new Color((float)202/255, (float)188/255, (float)138/255, 1);
			
			foreach (HighScore scr in scoreTable)
			{
				// Checked once per row, because building many rows can span the moment a game
				// starts; an early exit leaves a partial grid that the game start clears.
				if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
				{
					yield break;
				}
				listItemCount++;
				rank++;
				
				// Zero-padded row names keep alphabetical and numeric order the same, for example
				// 9 gives "highscore009", which sorts before "highscore010".
				itemName = "highscore" + listItemCount.ToString("000");
				
				GameObject listItem = leaderboardPlayers.Get();
				listItem.transform.parent = gridFacebookFriends.transform;
				listItem.name = itemName;
				
				//set picture
				GameObject profilePicture = listItem.transform.Find("profile-picture").gameObject;
				// Child paths must match the facebookFriendPrefab hierarchy; Find returns null for
				// a missing child and the next lines would then fail.
				UILabel playerName = listItem.transform.Find("txt-name").GetComponent<UILabel>();
				GameObject buttonFBPlayer = listItem.transform.Find("button-facebook-friend").gameObject;
				UILocalize buttonFBPlayerLabel = listItem.transform.Find("button-facebook-friend/txt-connect").GetComponent<UILocalize>();
				UISlicedSprite buttonFBPlayerSprite = listItem.transform.Find("button-facebook-friend/background-group/background-button").GetComponent<UISlicedSprite>();
				
				// Pooled rows keep whatever sprite and button state they had last time, so both
				// are reset before this row decides them again.
				buttonFBPlayerSprite.spriteName = "button-big-blue";
				buttonFBPlayer.SetActive(true);
				
				// Rows whose photo is not cached yet are remembered by Facebook id so
				// showFacebookProfilePicture can fill in the picture and name when the download
				// finishes; entries with an empty id (the built-in rows) are skipped.
				if(facebookProfilePhotos == null || !(facebookProfilePhotos.ContainsKey(scr.fbid)))
				{
					if(scr.fbid!=string.Empty)
					{
						facebookProfilePhotoGameobjects[scr.fbid] = profilePicture;
						facebookProfileLabelGameobjects[scr.fbid] = playerName;
					}
				}
				
				listItem.transform.parent = gridFacebookFriends.transform;
				// Local position and scale are reset because a pooled row may carry values from an
				// earlier parent; the grid's Reposition sets the final layout.
				listItem.transform.localPosition = Vector3.zero;
				listItem.transform.localScale = Vector3.one;
				listItem.layer = gridFacebookFriends.layer;
				
				btnGeneral buttonFBPlayerScript = buttonFBPlayer.GetComponent<btnGeneral>();
				// Type 0 is the default; invite rows switch it to 5 and brag rows to 6, and
				// facebookUserId is set for those two.
				buttonFBPlayerScript.type = 0;
				
				//colors
				listItem.transform.Find("background").GetComponent<UISprite>().color = listItem.transform.Find("background-line-top").GetComponent<UISprite>().color = listItem.transform.Find("background-ranking").GetComponent<UISprite>().color = backgroundTint;
				
				//load facebook profile picture
				Material picMaterial = new Material(Shader.Find("Unlit/Transparent Colored (AlphaClip)"));
				// Each row gets its own material so assigning one row's picture does not change
				// the others.
				profilePicture.GetComponent<UITexture>().material = picMaterial;
				
				// Server rows: pictures come from the Facebook photo cache; a missing entry leaves
				// the material empty until the download arrives.
				if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer() && _scriptServerHandler.getLeaderBoard()!=null)
				{
					if(facebookProfilePhotos.ContainsKey(scr.fbid))
					{
						picMaterial.mainTexture = facebookProfilePhotos[scr.fbid] as Texture2D;
					}
				
					// The player's row hides its button, records playerRanking as this 1-based
					// rank and uses the highlight tints.
					if(scr.fbid == _scriptServerHandler.getFacebookId()) //player
					{
						buttonFBPlayer.SetActive(false);
						
						playerRanking = rank;
						
						listItem.transform.Find("background").GetComponent<UISprite>().color = listItem.transform.Find("background-line-top").GetComponent<UISprite>().color = listItem.transform.Find("background-ranking").GetComponent<UISprite>().color = backgroundTintPlayer;
						
						listItem.transform.Find("background-line-bottom").GetComponent<UISprite>().color = backgroundTint2Player;
						
						listItem.transform.Find("rank/txt-ranking").GetComponent<UILabel>().text = rank.ToString();
						listItem.transform.Find("txt-level").GetComponent<UILabel>().text = scr.level.ToString();
						listItem.transform.Find("group/txt-points").GetComponent<UILabel>().text = scr.score.ToString();
						playerName.text = scr.name;
					}
					else if(scr.score == -1) //invite players
					{
						buttonFBPlayerLabel.key = "Invite";
						buttonFBPlayerLabel.Localize();
						buttonFBPlayerScript.type = 5;
						buttonFBPlayerScript.facebookUserId = scr.fbid;
						listItem.transform.Find("rank/txt-ranking").GetComponent<UILabel>().text = "-";
						listItem.transform.Find("txt-level").GetComponent<UILabel>().text = "-";
						listItem.transform.Find("group/txt-points").GetComponent<UILabel>().text = "0";
						playerName.text = scr.name;
					}
					else //opponents
					{
						// Brag appears when this row's rank is greater than playerRanking; once
						// the player's row has set playerRanking, that means every later,
						// lower-scored row, and rows above the player hide the button.
						if(playerRanking < rank)
						{
							buttonFBPlayerLabel.key = "Brag";
							buttonFBPlayerLabel.Localize();
							buttonFBPlayerSprite.spriteName = "button-big";
							buttonFBPlayerScript.type = 6;
							buttonFBPlayerScript.facebookUserId = scr.fbid;
						}
						else
						{
							buttonFBPlayer.SetActive(false);
						}
						
						listItem.transform.Find("rank/txt-ranking").GetComponent<UILabel>().text = rank.ToString();
						listItem.transform.Find("txt-level").GetComponent<UILabel>().text = scr.level.ToString();
						listItem.transform.Find("group/txt-points").GetComponent<UILabel>().text = scr.score.ToString();
						playerName.text = scr.name;
					}
				}
				else
				{
					// Built-in table: magician -1 is the player, shown with playerProfilePhoto;
					// every other row shows the magician portrait at its index.
					if(scr.magician == -1) //player
					{
						picMaterial.mainTexture = playerProfilePhoto;
						buttonFBPlayer.SetActive(false);
						
						playerRanking = rank;
						
						listItem.transform.Find("background").GetComponent<UISprite>().color = listItem.transform.Find("background-line-top").GetComponent<UISprite>().color = listItem.transform.Find("background-ranking").GetComponent<UISprite>().color = backgroundTintPlayer;
						
						listItem.transform.Find("background-line-bottom").GetComponent<UISprite>().color = backgroundTint2Player;
						
						listItem.transform.Find("rank/txt-ranking").GetComponent<UILabel>().text = rank.ToString();
						listItem.transform.Find("txt-level").GetComponent<UILabel>().text = scr.level.ToString();
						listItem.transform.Find("group/txt-points").GetComponent<UILabel>().text = scr.score.ToString();
						playerName.text = scr.name;
						
						// Without a server-registered Facebook id, the connect prompt is inserted
						// right after the player's row. It takes the next listItemCount in its
						// name so it sorts directly after that row.
						if(!_scriptServerHandler.facebookIdRegisteredToServer())
						{
							listItemCount++;
							
							facebookConnectGO.transform.parent = gridFacebookFriends.transform;
							facebookConnectGO.transform.localPosition = Vector3.zero;
							facebookConnectGO.transform.localScale = Vector3.one;
							facebookConnectGO.layer = gridFacebookFriends.layer;
							NGUITools.SetActive(facebookConnectGO, true);
							facebookConnectGO.name = "highscore" + listItemCount.ToString("000");
						}
					}
					else //opponents
					{
						// Opponent rows of the built-in table have no Facebook button and use
						// characterProfilePhotos[scr.magician].
						buttonFBPlayer.SetActive(false);
						picMaterial.mainTexture = characterProfilePhotos[scr.magician];
						
						listItem.transform.Find("rank/txt-ranking").GetComponent<UILabel>().text = rank.ToString();
						listItem.transform.Find("txt-level").GetComponent<UILabel>().text = scr.level.ToString();
						listItem.transform.Find("group/txt-points").GetComponent<UILabel>().text = scr.score.ToString();
						playerName.text = scr.name;
					}
				}
			}
			
			// Reposition lays out the rows, ResetPosition scrolls back to the top, and then the
			// panel is moved down so the player's row is visible.
			gridFacebookFriends.GetComponent<UIGrid>().Reposition();
			panelFacebookFriends.GetComponent<UIDraggablePanel>().ResetPosition();
			float rowHeight = gridFacebookFriends.GetComponent<UIGrid>().cellHeight;
			if(playerRanking > 2)
			{
				// Moves the list by (playerRanking - 2) rows so the player's row appears second
				// from the top; with playerRanking 5 and a cellHeight of 60 the list moves 180
				// units, showing rows 4 and 5 at the top.
				panelFacebookFriends.GetComponent<UIDraggablePanel>().MoveRelative(new Vector3(0, rowHeight * (playerRanking - 2), 0));
			}
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Refreshes the first panel: button layout, leaderboard rebuild, the end screen's score label
	/// set to the high score, and the gem count; the replay button is hidden until a game ends with
	/// recording on.
	/// </summary>
	public void initData()
	{
		updateStatsWindow();
		
		txtGameEndScore.text = _scriptGameAreaSinglePlayer.stats1PM2HighScore.ToString();
		
		buttonGameEndShareEveryplay.SetActive(false);
		
		txtGems.text = _scriptShopItemManager.generalGems.ToString();
	}
	
	/// <summary>
	/// Players below BOOSTS_UNLOCKED_LEVEL get Play2, which starts the game directly; others get
	/// Next, which leads to the boost panel. The Game Center button is always hidden.
	/// </summary>
	public void setFirstPanelButtons()
	{
		if (_scriptLevelManager.generalLevel >= GlobalVars.BOOSTS_UNLOCKED_LEVEL)
		{
			NGUITools.SetActive(buttonNext, true);
			NGUITools.SetActive(buttonPlay2, false);
		}
		else
		{
			NGUITools.SetActive(buttonPlay2, true);
			NGUITools.SetActive(buttonNext, false);
		}
		NGUITools.SetActive(buttonShareGamecenter, false);
	}
	
	/// <summary>
	/// Sets up the first panel's buttons and restarts the leaderboard rebuild by name, so
	/// StartGamePlay can still stop it.
	/// </summary>
	private void updateStatsWindow()
	{
		setFirstPanelButtons();
		
		StartCoroutine("updateLeaderboard");
	}
	
	/// <summary>
	/// Fills the three statistics labels from values saved under ES2 keys, not from live fields,
	/// after asking LevelManager to update its level statistics. Each label holds one value per
	/// line and a missing key shows its default.
	/// </summary>
	private void initStatistics()
	{
		_scriptLevelManager.updateLevelStatistics();
		
		string profileStats1 = string.Empty;
		string profileStats2 = string.Empty;
		string profileStats3 = string.Empty;
		
		
		// Column one: level (default 1), high score (default "-") and general multiplier (default
		// 1); the last line has no newline so the label ends without a blank line.
		profileStats1 += ES2.Exists("generalLevel") ? ES2.Load<int>("generalLevel") + "\n" : "1\n";
		profileStats1 += ES2.Exists("stats1PM2HighScore") ? ES2.Load<float>("stats1PM2HighScore") + "\n" : "-\n";
		profileStats1 += ES2.Exists("generalMultiplier") ? ES2.Load<int>("generalMultiplier") + string.Empty : "1";
		
		// Column two: the four per-magician multipliers, each defaulting to 0.
		profileStats2 += ES2.Exists("multiplier0") ? ES2.Load<int>("multiplier0") + "\n" : "0\n";
		profileStats2 += ES2.Exists("multiplier1") ? ES2.Load<int>("multiplier1") + "\n" : "0\n";
		profileStats2 += ES2.Exists("multiplier2") ? ES2.Load<int>("multiplier2") + "\n" : "0\n";
		profileStats2 += ES2.Exists("multiplier3") ? ES2.Load<int>("multiplier3") + string.Empty : "0";
		
		// Column three: games, time played, matches, L, T and X bonuses and the two special
		// counts, each "-" when never saved.
		profileStats3 += ES2.Exists("stats1PM2GamesCount") ? ES2.Load<int>("stats1PM2GamesCount") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PM2TimePlayed") ? ES2.Load<int>("stats1PM2TimePlayed") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PMatchCount") ? ES2.Load<int>("stats1PMatchCount") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PBonusLCount") ? ES2.Load<int>("stats1PBonusLCount") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PBonusTCount") ? ES2.Load<int>("stats1PBonusTCount") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PBonusXCount") ? ES2.Load<int>("stats1PBonusXCount") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PSpecialSameColored") ? ES2.Load<int>("stats1PSpecialSameColored") + "\n" : "-\n";
		profileStats3 += ES2.Exists("stats1PSpecialQuestion") ? ES2.Load<int>("stats1PSpecialQuestion") + string.Empty : "-";
		
		txtProfileStats1.GetComponent<UILabel>().text = profileStats1;
		txtProfileStats2.GetComponent<UILabel>().text = profileStats2;
		// Two trailing newlines are appended to the third label only.
		txtProfileStats3.GetComponent<UILabel>().text = profileStats3 + "\n\n";
	}
	
	#region Windows animation management
	/// <summary>
	/// The gems button either opens the shop on its first page or, when the shop is already open,
	/// slides it back to page one. It is ignored while menus animate or a level-up is being shown.
	/// </summary>
	public void addGemsClicked()
	{
		if(!animatingMenus && !_scriptLevelManager.playerLeveledUp)
		{
			animatingMenus = true;
			
			// Any running end-of-game count is finished at once so it does not keep animating
			// under the shop.
			stopCalculations();
			
			SliderButton.isEnabled = false;
			
			// When the active mission set is 4 and its first mission is still open, opening the
			// shop completes that mission.
			if(_scriptMissionManager.getActiveMissionSet() == 4 && !_scriptMissionManager.completedMission1)
			{
				_scriptMissionManager.completeMission(1, true, false);
			}
			
			if(currentShopPanel == 0)
			{
				if(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
				{
					_scriptTutorial.showTutorialMessage(92);
				}
				
				OpenWindowShop();
				// The black popup overlay fades in first and its tween then calls
				// animateWindowShop, which slides the shop into view.
				blackPopupFadeIn("animateWindowShop");
				
				// currentShopPanel 1 means the shop now counts as open, so the next press of this
				// button takes the else branch.
				_scriptShopItemManager.buyLocation = 3;
				currentShopPanel = 1;
			}
			else
			{
				Dictionary<string, string> flurryParams = new Dictionary<string, string>();
				flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
				flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
				Plugin.sendFlurry("Shop_Plus", flurryParams);
				
				openGemsShop();
			}
		}
	}
	
	public void openGemsShop()
	{
		// Passes the current page so the coroutine knows whether a slide back from page two is
		// needed.
		StartCoroutine(animateSwitchToGemPage(currentShopPanel));
	}
	
	/// <summary>
	/// From page two, slides page two out and page one back in, then resets and hides page two.
	/// From page one nothing moves; in both cases the page becomes 1 and animatingMenus is cleared.
	/// </summary>
	private IEnumerator animateSwitchToGemPage(int page)
	{
		if(page>1)
		{
			ActiveAnimation.Play(panelShop2.animation, "MoveRightToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
			ActiveAnimation.Play(panelShop1.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
			
			yield return new WaitForSeconds(panelShop1.animation.clip.length);
			
			panelShop2.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
			NGUITools.SetActive(panelShop2, false);
		}		
		
		currentShopPanel = 1;
		animatingMenus = false;
	}
	
	/// <summary>
	/// The shop panel and its first page are activated before the fade so the item grids can be
	/// laid out while still hidden behind the overlay.
	/// </summary>
	public void OpenWindowShop()
	{
		NGUITools.SetActive(PanelShop, true);
		NGUITools.SetActive(panelShop1, true);
		
		_scriptShopItemManager.repositionGrids();
	}
	
	public void animateWindowShop()
	{
		// The overlay is marked static once fully faded in; the fade helpers turn it back to
		// dynamic before tweening it again.
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
		StartCoroutine("shopAnimating");
	}
	
	/// <summary>
	/// Plays the shop's drop-in clip and waits for its length before clearing animatingMenus and
	/// recording view 4.
	/// </summary>
	private IEnumerator shopAnimating()
	{	
		AudioController.Play("swoosh");
		ActiveAnimation.Play(PanelShop.animation, "animShopTopToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(PanelShop.animation.clip.length);
		PanelShop.GetComponent<UIPanel>().widgetsAreStatic = false;
		animatingMenus = false;
		
		currentView = 4;
	}
	
	/// <summary>
	/// Sends the shop close analytics event, plays the shop animation in reverse and fades the
	/// popup overlay out; the fade's end calls CloseWindowShop, which clears animatingMenus.
	/// </summary>
	public void shopCloseClicked()
	{
		if(!animatingMenus)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Shop_Close", flurryParams);
		
			animatingMenus = true;
			
			PanelShop.GetComponent<UIPanel>().widgetsAreStatic = true;
			AudioController.Play("swoosh");
			ActiveAnimation.Play(PanelShop.animation, "animShopTopToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
			blackPopupFadeOut("CloseWindowShop");
			
			currentShopPanel = 0;
			
			// When the shop was opened from the buy-more-time window, the top-right gems panel is
			// slid away again.
			if(_scriptShopItemManager.buyingExtraTime)
			{
				GemsRightToCenter(true);
			}
			
			// During tutorial phase 100 before tutorial four is complete, closing the shop shows
			// the next tutorial message and leaves only the Next button usable.
			if(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
			{
				_scriptTutorial.showTutorialMessage(96);
				SliderButton.isEnabled = false;
				buttonNext.GetComponent<UIButton>().isEnabled = true;
			}
		}
	}
	
	/// <summary>
	/// Runs when the overlay fade-out ends. It resets both shop pages and their drag areas so the
	/// next opening starts on page one at the top, hides the shop and overlay, and clears
	/// animatingMenus.
	/// </summary>
	public void CloseWindowShop()
	{
		// Returning to the buy-more-time window: music is resumed if paused, the window is shown
		// and a fresh 3-second countdown starts.
		if(_scriptShopItemManager.buyingExtraTime)
		{
			if(AudioController.IsMusicPaused())
			{
				AudioController.UnpauseMusic(0f);
			}
			NGUITools.SetActive(PanelBuyMoreTime, true);
			startTimeSlider();
		}
		
		panelShop1.transform.localPosition = panelShop1pos;
		panelShop2.transform.localPosition = panelShop2pos;
		panelShop1.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
		panelShop2.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
		
		NGUITools.SetActive(PanelShop, false);
		NGUITools.SetActive(PanelBlackPopup, false);
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
		
		// The slider button stays disabled while tutorial four is in progress, otherwise it is
		// re-enabled.
		if(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
		{
			SliderButton.isEnabled = false;
		} 
		else 
		{
			SliderButton.isEnabled = true;
		}
		
		animatingMenus = false;
		
		currentView = 0;
	}
	
	/// <summary>
	/// Slides from page two back to page one.
	/// </summary>
	public void shopToPage1Clicked()
	{
		if(!animatingMenus)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Shop_Page2", flurryParams);
			
			animatingMenus = true;
			StartCoroutine("animateShopToPage1");
		}
	}
	
	/// <summary>
	/// Slides from page one to page two; in tutorial phase 100 the shop's add-gems button is
	/// disabled and tutorial message 93 is shown.
	/// </summary>
	public void shopToPage2Clicked()
	{
		if(!animatingMenus)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Shop_Page1", flurryParams);
			
			animatingMenus = true;
			StartCoroutine("animateShopToPage2");
			
			if(_scriptTutorial.tutorialActive == 100)
			{
				_scriptShopItemManager.btnAddGems.GetComponent<UIButton>().isEnabled = false;
				_scriptTutorial.showTutorialMessage(93);
			}
		}
	}
	
	/// <summary>
	/// Page two slides out to the right while page one returns from the left; after the clip length
	/// page two is reset and hidden, and the page becomes 1.
	/// </summary>
	private IEnumerator animateShopToPage1()
	{		
		ActiveAnimation.Play(panelShop2.animation, "MoveRightToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		ActiveAnimation.Play(panelShop1.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(panelShop1.animation.clip.length);
		
		panelShop2.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
		
		NGUITools.SetActive(panelShop2, false);
		currentShopPanel = 1;
		animatingMenus = false;
		
		currentView = 4;
	}
	
	/// <summary>
	/// Opposite of animateShopToPage1: page one is reset and hidden after the slide and the page
	/// becomes 2.
	/// </summary>
	private IEnumerator animateShopToPage2()
	{
		ActiveAnimation.Play(panelShop2.animation, "MoveRightToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		ActiveAnimation.Play(panelShop1.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(panelShop1.animation.clip.length);
		
		panelShop1.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
		
		NGUITools.SetActive(panelShop1, false);
		currentShopPanel = 2;
		animatingMenus = false;
		
		currentView = 5;
	}
	
	/// <summary>
	/// Opens the statistics window: finishes any end-of-game count, disables the gems and progress
	/// buttons, loads the saved statistics and fades the overlay in before the panel slides up.
	/// </summary>
	public void statisticsClicked()
	{
		if(!animatingMenus && !_scriptLevelManager.playerLeveledUp)
		{
			animatingMenus = true;
			
			stopCalculations();
			
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Profile", flurryParams);
			
			buttonAddGems.isEnabled = false;
			buttonProgressBar.isEnabled = false;
			
			initStatistics();
			
			OpenWindowStatistics();
			blackPopupFadeIn("animateWindowStatistics");
		}
	}
	
	/// <summary>
	/// The draggable list is reset each time so the window opens scrolled to the top.
	/// </summary>
	public void OpenWindowStatistics()
	{
		NGUITools.SetActive(PanelStatistics, true);
		WindowStatisticsDraggableList.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	public void animateWindowStatistics()
	{
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
		StartCoroutine("statisticsAnimating");
	}
	
	/// <summary>
	/// Plays the bottom-to-centre clip, waits its length, then clears animatingMenus and records
	/// view 2.
	/// </summary>
	private IEnumerator statisticsAnimating()
	{
		AudioController.Play("swoosh");
		ActiveAnimation.Play(PanelStatistics.animation, "animBottomToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(PanelStatistics.animation.clip.length);
		animatingMenus = false;
		currentView = 2;
	}
	
	
	/// <summary>
	/// The clip is played in reverse with DisableAfterReverse, so the panel deactivates itself; the
	/// fade-out then calls CloseWindowStatistics.
	/// </summary>
	public void statisticsCloseClicked()
	{
		if(!animatingMenus)
		{
			animatingMenus = true;
			AudioController.Play("swoosh");
			ActiveAnimation.Play(PanelStatistics.animation, "animBottomToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
			blackPopupFadeOut("CloseWindowStatistics");
		}
	}
	
	/// <summary>
	/// Runs at the end of the overlay fade-out: hides the overlay, re-enables the buttons disabled
	/// on opening and clears animatingMenus.
	/// </summary>
	public void CloseWindowStatistics()
	{
		NGUITools.SetActive(PanelBlackPopup, false);
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
		
		buttonAddGems.isEnabled = true;
		buttonProgressBar.isEnabled = true;
		animatingMenus = false;
		
		currentView = 0;
	}
	
	/// <summary>
	/// Leaves for the main menu. animatingMenus stays set because the fade ends in a scene load
	/// (restartScene is false), so no other menu can start meanwhile.
	/// </summary>
	public void homeClicked()
	{
		if(!animatingMenus && !_scriptLevelManager.playerLeveledUp)
		{
			animatingMenus = true;
			
			stopCalculations();
			
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Home", flurryParams);
			
			animatingMenus = true;
			
			blackTransitionFadeOut();
		}
	}
	
	/// <summary>
	/// The same popup serves exit and restart: its yes button is pointed at exitYesClicked here and
	/// its message key is changed before the popup animates in over the faded overlay.
	/// </summary>
	public void pauseMainmenuClicked()
	{
		NGUITools.SetActive(PanelPause, false);
		AudioController.Play("notice");
		popupExit.transform.Find("button-yes").GetComponent<UIButtonMessage>().functionName = "exitYesClicked";
		popupExit.transform.Find("txt-message").GetComponent<UILocalize>().key = "txtMessageExit";
		popupExit.transform.Find("txt-message").GetComponent<UILocalize>().Localize();
		
		blackPopupFadeIn("popupFaded");
		popupExitOpened = true;
		ActiveAnimation.Play(popupExit.animation, "animPopup", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	/// <summary>
	/// Same popup as pauseMainmenuClicked, but yes now calls restartYesClicked and the message asks
	/// about restarting.
	/// </summary>
	public void pauseRestartClicked()
	{
		NGUITools.SetActive(PanelPause, false);
		AudioController.Play("notice");
		popupExit.transform.Find("button-yes").GetComponent<UIButtonMessage>().functionName = "restartYesClicked";
		popupExit.transform.Find("txt-message").GetComponent<UILocalize>().key = "txtMessageRestart";
		popupExit.transform.Find("txt-message").GetComponent<UILocalize>().Localize();
				
		blackPopupFadeIn("popupFaded");
		popupExitOpened = true;
		ActiveAnimation.Play(popupExit.animation, "animPopup", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	/// <summary>
	/// Closes the popup and shows the pause panel again; the overlay fade-out then calls
	/// ClosePopupExit.
	/// </summary>
	public void exitNoClicked()
	{
		popupExitOpened = false;
		ActiveAnimation.Play(popupExit.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		blackPopupFadeOut("ClosePopupExit");
		NGUITools.SetActive(PanelPause, true);
	}
	
	public void ClosePopupExit()
	{
		NGUITools.SetActive(PanelBlackPopup, false);
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
	}
	
	/// <summary>
	/// Stops any recording, restores Time.timeScale to 1 so the next scene does not start with a
	/// paused clock, and fades to black; with restartScene false the fade ends by loading the main
	/// menu.
	/// </summary>
	public void exitYesClicked()
	{
		stopEveryplayRecording();
		
		Time.timeScale = 1;
		blackTransitionFadeOut();
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
		Plugin.sendFlurry("Pause_Exit", flurryParams);
	}
	
	/// <summary>
	/// Same as exitYesClicked except restartScene is set, so blackTransitionFadeOutDone reloads the
	/// single-player scene instead.
	/// </summary>
	public void restartYesClicked()
	{	
		stopEveryplayRecording();
		
		Time.timeScale = 1;
		restartScene = true;
		blackTransitionFadeOut();
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
		Plugin.sendFlurry("Pause_Restart", flurryParams);
	}
	
	/// <summary>
	/// Stops an Everyplay recording only when Everyplay is supported, recording is enabled in the
	/// game area (generalRecord 1) and a recording is running, then attaches the current score as
	/// metadata.
	/// </summary>
	public void stopEveryplayRecording()
	{
		if(Everyplay.SharedInstance.IsSupported() && _scriptGameAreaSinglePlayer.generalRecord == 1 && Everyplay.SharedInstance.IsRecording())
		{
			Everyplay.SharedInstance.StopRecording();
			Everyplay.SharedInstance.SetMetadata("score", _scriptGameAreaSinglePlayer.score);
		}
	}
	
	public void statsClicked()
	{
	
	}
	
	/// <summary>
	/// Opens the missions window: finishes any end-of-game count, disables the gems and progress
	/// buttons and lets MissionManager prepare the panel before the overlay fades in.
	/// </summary>
	public void missionsClicked()
	{
		if(!animatingMenus && !_scriptLevelManager.playerLeveledUp)
		{
			animatingMenus = true;
			
			stopCalculations();
			
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Missions", flurryParams);
			
			buttonAddGems.isEnabled = false;
			buttonProgressBar.isEnabled = false;
			
			_scriptMissionManager.OpenPanelMissions();
			blackPopupFadeIn("animatePanelMissions");
		}
	}
	
	public void animatePanelMissions()
	{
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
		StartCoroutine("missionsAnimating");
	}
	
	/// <summary>
	/// Slides the missions panel up, waits for the clip length, then clears animatingMenus and
	/// records view 3.
	/// </summary>
	private IEnumerator missionsAnimating()
	{
		AudioController.Play("swoosh");
		ActiveAnimation.Play(PanelMissions.animation, "animBottomToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		yield return new WaitForSeconds(PanelMissions.animation.clip.length);
		animatingMenus = false;
		currentView = 3;
	}
	
	/// <summary>
	/// MissionManager plays its own close animation; the overlay fade-out then calls
	/// ClosePanelMissions, which clears animatingMenus.
	/// </summary>
	public void missionsCloseClicked()
	{	
		if(!animatingMenus)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Missions_Close", flurryParams);
			
			animatingMenus = true;
			AudioController.Play("swoosh");
			_scriptMissionManager.ClosePanelMissions();
			blackPopupFadeOut("ClosePanelMissions");
		}
	}
	
	/// <summary>
	/// Restores the state changed by missionsClicked once the overlay has faded out.
	/// </summary>
	public void ClosePanelMissions()
	{
		NGUITools.SetActive(PanelBlackPopup, false);
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
		
		buttonAddGems.isEnabled = true;
		buttonProgressBar.isEnabled = true;
		animatingMenus = false;
		currentView = 0;
	}
	
	public void closeMissionsOpenShop()
	{
		// Runs the close and the shop opening in sequence.
		StartCoroutine("animMissionsToShop");
	}
	
	private IEnumerator animMissionsToShop()
	{
		// addGemsClicked after the 0.5 second wait only opens the shop if animatingMenus has been
		// cleared by then, that is if ClosePanelMissions has already run.
		missionsCloseClicked();
		yield return new WaitForSeconds(0.5f);
		addGemsClicked();
	}
	
	/// <summary>
	/// Starts a Facebook login asking only for the email read permission. The result arrives
	/// through facebookSessionOpenedEvent or facebookLoginFailedEvent, which both check loggingIn.
	/// </summary>
	public void facebookConnectClicked()
	{
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
		Plugin.sendFlurry("FB_Connect", flurryParams);
		
		// A login starts when none is running and no Facebook id is stored, or when an id is
		// stored but its session is no longer valid.
		if((!loggingIn && !_scriptServerHandler.hasFacebookId())|| (!_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.hasFacebookId()))
		{
			loggingIn = true;
			
			NGUITools.SetActive(panelFacebookFriends, false);
			NGUITools.SetActive(groupFacebookWaiting, true);
			
			labelConnecting.key = "Syncing";
			labelConnecting.Localize();
			
			NGUITools.SetActive(PanelConnecting, true);
			
			string[] readPermissions = new string[] { "email" };
			FacebookCombo.loginWithReadPermissions(readPermissions);
		}
	}
	
	//Get Leaderboard
	private IEnumerator waitForLeaderboardResponse()
	{
		// Waits for the server leaderboard, then shows the friends list if a Facebook id is known
		// and gameState is not 4, otherwise hides both the list and the spinner. Starts with the
		// shared game-start guard.
		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		}
		
		yield return StartCoroutine("GetLeaderboardsFromServer");
		
		if(_scriptServerHandler.getFacebookId() != string.Empty && _scriptGameAreaSinglePlayer.gameState != 4)
		{
			NGUITools.SetActive(panelFacebookFriends, true);
			NGUITools.SetActive(groupFacebookWaiting, false);
		} 
		else 
		{
			NGUITools.SetActive(panelFacebookFriends, false);
			NGUITools.SetActive(groupFacebookWaiting, false);
		}
	}
	
	/// <summary>
	/// Uploads the finished game's counters, the three selected boosts and the first four character
	/// multipliers; characterMultipliers must therefore hold at least four entries. The same four
	/// Facebook and player checks as the leaderboard apply.
	/// </summary>
	private IEnumerator UploadScoreToServer()
	{
		if(_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer() && _scriptServerHandler.hasFacebookId() && _scriptServerHandler.hasPlayerId())
		{	
			yield return StartCoroutine(_scriptServerHandler.initScoreUpload(
				_scriptGameAreaSinglePlayer.score, 
				_scriptGameAreaSinglePlayer.amountBonusGems, 
				_scriptGameAreaSinglePlayer.amountMatches,
				_scriptGameAreaSinglePlayer.amountExtraTimeBought,
				_scriptGameAreaSinglePlayer.amountBonusLShapes,
				_scriptGameAreaSinglePlayer.amountBonusTShapes,
				_scriptGameAreaSinglePlayer.amountBonusXShapes,
				_scriptGameAreaSinglePlayer.amountSpecialSameColored,
				_scriptGameAreaSinglePlayer.amountSpecialQuestion,
				_scriptGameAreaSinglePlayer.amountSpecialBombMode,
				_scriptGameAreaSinglePlayer.amountSpecialStarMode,
				_scriptGameAreaSinglePlayer.amountSpecialLineMode,
				_scriptBoostItemHandler.selectedBoost1,
				_scriptBoostItemHandler.selectedBoost2,
				_scriptBoostItemHandler.selectedBoost3,
				characterMultipliers[0],
				characterMultipliers[1],
				characterMultipliers[2],
				characterMultipliers[3]
				));
		}
	}
	
	/// <summary>
	/// Syncs the player with the server, reloads the level, shop and mission managers if the server
	/// had newer data, grants the one-time connect reward and finally rebuilds the leaderboard.
	/// </summary>
	private IEnumerator serverInitUser()
	{
		connectingToServer = true;
		
		// Registration state is read before the sync, so comparing it with the state afterwards
		// shows whether this sync registered the Facebook id for the first time.
		bool fbreg = _scriptServerHandler.facebookIdRegisteredToServer();
		
		// Runs initUser on ServerHandler's own MonoBehaviour and waits for it to finish.
		yield return _scriptServerHandler.StartCoroutine("initUser");
		
		// Server data replaced the local data, so every manager reloads its values and refreshes
		// its UI, and the statistics labels are rebuilt.
		if(_scriptServerHandler.serverHadNewerData())
		{
			_scriptLevelManager.initValues();
			_scriptLevelManager.initProgressBar();
			_scriptShopItemManager.initValues();
			_scriptShopItemManager.initGemText();
			_scriptShopItemManager.setShopItemStatuses();
			_scriptMissionManager.initValues();
			_scriptMissionManager.loadActiveMissions(false);
			initStatistics();
		}
		
		if(PanelConnecting.activeSelf)
		{
			NGUITools.SetActive(PanelConnecting, false);
		}
		
		bool fbregnow = _scriptServerHandler.facebookIdRegisteredToServer();
		
		// ES2 key "frc" records that the connect reward was given; it is saved as 1 below.
		int frc = ES2.Exists("frc") ? ES2.Load<int>("frc") : 0;
		
		// The reward is paid only when it was never paid before and the id went from unregistered
		// to registered during this sync: 5000 gems with a success popup.
		if(frc == 0 && !fbreg && fbregnow)
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("FB_Server_Connected", flurryParams);
			
			AudioController.Play("notice");
			popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
			popupMessage.GetComponent<PopupMessage>().showMessage("titleSuccessWWW1", "txtSuccessWWW1", string.Empty, false, false);
			
			_scriptShopItemManager.addGems(5000, true);
			
			ES2.Save(1, "frc");
		}
		
		// Clearing both flags here re-enables the Facebook events, the focus handler and
		// end-of-game syncs.
		loggingIn = false;
		connectingToServer = false;
		
		StartCoroutine("updateLeaderboard");
	}
	
	/// <summary>
	/// Builds scoreTable from the server leaderboard followed by the friends to invite, and starts
	/// Facebook picture requests for ids without a cached photo. The table length is the
	/// leaderboard count plus the invite count, so with 6 entries and 3 invites there are 9 slots:
	/// the server rows fill 0 to 5 and the invites 6 to 8.
	/// </summary>
	private IEnumerator GetLeaderboardsFromServer()
	{
		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		}
		
		// Runs initLeaderBoard on ServerHandler and waits for it before reading its result.
		yield return _scriptServerHandler.StartCoroutine("initLeaderBoard");

		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		}
		
		ArrayList leaderboard = _scriptServerHandler.getLeaderBoard();
		ArrayList inviteUsers = _scriptServerHandler.getInviteUsers();
		
		if(leaderboard != null)
		{
		    // A null invite list counts as empty, so only the leaderboard entries take slots.
		    int tableCount = (inviteUsers != null) ? leaderboard.Count + inviteUsers.Count : leaderboard.Count;
		    scoreTable = new HighScore[tableCount];

			int listItemCount = 0;
			
			foreach(Hashtable fbuser in leaderboard)
			{	
				if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
				{
					yield break;
				}
				
				// Server rows have magician -1 and take name, high score, Facebook id and level
				// from the entry's hashtable; Convert.ToInt32 on the string form throws for a
				// non-numeric highscore or level.
				scoreTable[listItemCount] = new HighScore(-1, fbuser["first"].ToString(), Convert.ToInt32(fbuser["highscore"].ToString()), fbuser["fbid"].ToString(), Convert.ToInt32(fbuser["level"].ToString()));
				
				// Photos are requested only for ids not in the cache. The callback arrives later,
				// possibly after the rows are built, and then places the picture through the maps
				// filled in updateLeaderboard.
				if(!facebookProfilePhotos.ContainsKey(fbuser["fbid"]))
				{
					// Requests the user's picture at 100 by 100 pixels; error and empty replies
					// are silently ignored and the row keeps an empty picture.
					Facebook.instance.graphRequest(fbuser["fbid"] + "?fields=picture.width(100).height(100)", Prime31.HTTPVerb.GET, (string error, object obj ) => {
						if(error != null)
						{
							
						} 
						else if (obj == null) 
						{
							
						}
						else 
						{
							var dict = obj as Dictionary<string,object>;
							if(dict!=null)
							{
								var dicpic = dict["picture"] as Dictionary<string,object>;
								if(dicpic!=null)
								{
									var dicdata = dicpic["data"] as Dictionary<string,object>;
									if(dicdata["url"].ToString()!=string.Empty)
									{
										if(!gameIsStarting || _scriptGameAreaSinglePlayer.gameState == 0 || _scriptGameAreaSinglePlayer.gameState == 3)
										{
											StartCoroutine(showFacebookProfilePicture(dict["id"].ToString(), dicdata["url"].ToString(), string.Empty));
										}
										
									}
								}
							}
						}
					});
				}
				listItemCount++;
			}
			
			//Those guys aren't on the server, get their names and pictures with FB api
			if(inviteUsers!=null)
			{
				// Friends to invite get score -1, level 0 and magician -1; updateLeaderboard turns
				// a score of -1 into an Invite row.
				for(int i=0;i<inviteUsers.Count;i++)
				{
					if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
					{
						yield break;
					}
					
					//check if we know the name already
					if(facebookProfileFirstNames.ContainsKey(inviteUsers[i].ToString()))
					{
						scoreTable[listItemCount] = new HighScore(-1, facebookProfileFirstNames[inviteUsers[i].ToString()].ToString(), -1, inviteUsers[i].ToString(), 0);
					} else {
						scoreTable[listItemCount] = new HighScore(-1, "-", -1, inviteUsers[i].ToString(), 0);
					}
					
					if(!facebookProfilePhotos.ContainsKey(inviteUsers[i]))
					{
						// This request also asks for first_name so the placeholder can be
						// replaced.
						Facebook.instance.graphRequest(inviteUsers[i] + "?fields=first_name,picture.width(100).height(100)", Prime31.HTTPVerb.GET, (string error, object obj ) => {
							if(error != null) 
							{
							} 
							else if (obj == null) 
							{
							}
							else 
							{
								var dict = obj as Dictionary<string,object>;
								if(dict!=null)
								{
									var dicpic = dict["picture"] as Dictionary<string,object>;
									if(dicpic!=null)
									{
										var dicdata = dicpic["data"] as Dictionary<string,object>;
										if(dicdata["url"].ToString()!=string.Empty)
										{
											if(!gameIsStarting || _scriptGameAreaSinglePlayer.gameState == 0 || _scriptGameAreaSinglePlayer.gameState == 3)
											{
												// Caching the first name lets the next rebuild show
												// it without waiting for another request.
												facebookProfileFirstNames[dict["id"].ToString()] = dict["first_name"].ToString();
												StartCoroutine(showFacebookProfilePicture(dict["id"].ToString(), dicdata["url"].ToString(), dict["first_name"].ToString()));
											}
										}
									}
								}
							}
						});
					}
					
					listItemCount++;
				}
			}
		}
	}
	
	/// <summary>
	/// Downloads one profile picture, caches it under the Facebook id and, if a row for that id was
	/// registered, shows the picture and, when given, the first name. The player's own picture also
	/// becomes playerProfilePhoto.
	/// </summary>
	private IEnumerator showFacebookProfilePicture(string fbid, string url, string firstName)
	{
		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		}
		
		// Placeholder texture that wwwPicture.texture replaces once the download is done.
		Texture2D picTexture = new Texture2D(50,50);
		WWW wwwPicture = new WWW(url);
		yield return wwwPicture;
		
		if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
		{
			yield break;
		}
		
		picTexture = wwwPicture.texture;
		
		if(picTexture!=null)
		{
			facebookProfilePhotos[fbid] = picTexture;
			
			// The Hashtable indexer returns null for a missing key, so ids with no registered row
			// give null containers and those updates are skipped while the photo is still cached.
			UILabel textContainer = facebookProfileLabelGameobjects[fbid] as UILabel;
			GameObject pictureContainer = facebookProfilePhotoGameobjects[fbid] as GameObject;
			
			if(firstName!=string.Empty && textContainer!=null)
			{
				textContainer.text = firstName.ToString();
			}
			
			if(pictureContainer!=null)
			{
				if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
				{
					yield break;
				}
				
				Material picMaterial = new Material(Shader.Find("Unlit/Transparent Colored (AlphaClip)"));
				pictureContainer.GetComponent<UITexture>().material = picMaterial;
				
				picMaterial.mainTexture = picTexture as Texture2D;
				
				
				if(gameIsStarting || (_scriptGameAreaSinglePlayer.gameState != 0 && _scriptGameAreaSinglePlayer.gameState != 3))
				{
					yield break;
				}
				
				if(fbid == _scriptServerHandler.getFacebookId()) //player
				{
					playerProfilePhoto = picTexture;
				}
			}
		}
		// The WWW object is released once its texture has been taken; the early exits above return
		// before reaching this line.
		wwwPicture.Dispose();
	}
	
	/// <summary>
	/// Moves from the first panel to the boost panel, or starts tutorial four instead when its
	/// conditions are met.
	/// </summary>
	public void nextClicked()
	{
		if(!animatingMenus && !_scriptLevelManager.playerLeveledUp)
		{
			animatingMenus = true;
			
			stopCalculations();
			
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Amulets", flurryParams);
			
			// Tutorial four takes priority; startTutorial4 clears animatingMenus itself because no
			// slide follows.
			if(okToStartTutorial4())
			{
				startTutorial4();
			}
			else
			{
	            NGUITools.SetActive(PanelBoosts, true);
				StartCoroutine("toSlide2");
				
				// During tutorial four only the Play button stays enabled on the boost panel, and
				// tutorial message 97 is shown.
				if(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
				{
					_scriptTutorial.showTutorialMessage(97);
					disableBoostPanelButtons();
					buttonPlay.GetComponent<UIButton>().isEnabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Waits 0.1 s, fills the boost panel, then slides the first panel out left and the boost panel
	/// in from the right. It waits for the boost clip before clearing animatingMenus and setting
	/// view 1.
	/// </summary>
	private IEnumerator toSlide2()
	{
		yield return new WaitForSeconds(0.1f);
		_scriptBoostItemHandler.showBoostPanelContents();
		
		AudioController.Play("swoosh");
		ActiveAnimation.Play(PanelFirst.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
		ActiveAnimation.Play(PanelBoosts.animation, "MoveRightToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(PanelBoosts.animation.clip.length);
		
		// A player who has not finished tutorial three gets the boost panel locked and tutorial
		// phase 4 started.
		if(_scriptTutorial.tutorial3Complete == 0)
		{
			disableBoostPanelButtons();
			_scriptTutorial.initTutorialPhase(4);
		}
		PanelBoosts.GetComponent<UIPanel>().widgetsAreStatic = false;
		animatingMenus = false;
		
		currentView = 1;
	}
	
	/// <summary>
	/// Disables every control on the boost panel plus the gems and slider buttons;
	/// enableBoostPanelButtons turns on exactly the same set.
	/// </summary>
	public void disableBoostPanelButtons()
	{
		buttonBack.GetComponent<UIButton>().isEnabled = false;
		buttonPlay.GetComponent<UIButton>().isEnabled = false;
		buttonAddGems.isEnabled = false;
		SliderButton.isEnabled = false;
		buttonBoost1.isEnabled = false;
		buttonBoost2.isEnabled = false;
		buttonBigBoost1.isEnabled = false;
		buttonBigBoost2.isEnabled = false;
	}
	
	public void enableBoostPanelButtons()
	{
		buttonBack.GetComponent<UIButton>().isEnabled = true;
		buttonPlay.GetComponent<UIButton>().isEnabled = true;
		buttonAddGems.isEnabled = true;
		SliderButton.isEnabled = true;
		buttonBoost1.isEnabled = true;
		buttonBoost2.isEnabled = true;
		buttonBigBoost1.isEnabled = true;
		buttonBigBoost2.isEnabled = true;
	}
	
	/// <summary>
	/// Locks the first panel, the shop controls and the draggable lists while tutorial four runs;
	/// enableFirstPanelButtons undoes the same list.
	/// </summary>
	public void disableFirstPanelButtons()
	{
		buttonHome.GetComponent<UIButton>().isEnabled = false;
		buttonNext.GetComponent<UIButton>().isEnabled = false;
		buttonPlay2.GetComponent<UIButton>().isEnabled = false;
		buttonShareFacebook.GetComponent<UIButton>().isEnabled = false;
		buttonShareTwitter.GetComponent<UIButton>().isEnabled = false;
		buttonMissions.GetComponent<UIButton>().isEnabled = false;
		buttonConnectFacebook.GetComponent<UIButton>().isEnabled = false;
		buttonGameEndShareEveryplay.GetComponent<UIButton>().isEnabled = false;
		
		SliderButton.isEnabled = false;
		buttonAddGems.isEnabled = false;
		buttonShopToPage1.isEnabled = false;
		buttonShopToPage2.isEnabled = false;
		
		//draggable lists
		panelFacebookFriends.GetComponent<UIDraggablePanel>().enabled = false;
		_scriptShopItemManager.shopDraggablePanel1.GetComponent<UIDraggablePanel>().enabled = false;
		_scriptShopItemManager.shopDraggablePanel2.GetComponent<UIDraggablePanel>().enabled = false;
		_scriptShopItemManager.btnShopClose1.isEnabled = false;
		_scriptShopItemManager.btnShopClose2.isEnabled = false;
		
		for(int i=0;i<_scriptShopItemManager.shopItem1Buybuttons.Count;i++)
		{
			_scriptShopItemManager.shopItem1Buybuttons[i].isEnabled = false;
		}
		for(int i=0;i<_scriptShopItemManager.shopItem2Buybuttons.Count;i++)
		{
			_scriptShopItemManager.shopItem2Buybuttons[i].isEnabled = false;
		}
	}
	
	/// <summary>
	/// After the blanket enable, setShopItemStatuses re-applies each shop item's own state, so
	/// items that should stay unavailable are disabled again.
	/// </summary>
	public void enableFirstPanelButtons()
	{
		buttonHome.GetComponent<UIButton>().isEnabled = true;
		buttonNext.GetComponent<UIButton>().isEnabled = true;
		buttonPlay2.GetComponent<UIButton>().isEnabled = true;
		buttonShareFacebook.GetComponent<UIButton>().isEnabled = true;
		buttonShareTwitter.GetComponent<UIButton>().isEnabled = true;
		buttonMissions.GetComponent<UIButton>().isEnabled = true;
		buttonConnectFacebook.GetComponent<UIButton>().isEnabled = true;
		buttonGameEndShareEveryplay.GetComponent<UIButton>().isEnabled = true;
		
		SliderButton.isEnabled = true;
		buttonAddGems.isEnabled = true;
		buttonShopToPage1.isEnabled = true;
		buttonShopToPage2.isEnabled = true;
		
		//draggable lists
		panelFacebookFriends.GetComponent<UIDraggablePanel>().enabled = true;
		_scriptShopItemManager.shopDraggablePanel1.GetComponent<UIDraggablePanel>().enabled = true;
		_scriptShopItemManager.shopDraggablePanel2.GetComponent<UIDraggablePanel>().enabled = true;
		_scriptShopItemManager.btnShopClose1.isEnabled = true;
		_scriptShopItemManager.btnShopClose2.isEnabled = true;
		
		_scriptShopItemManager.setShopItemStatuses();
	}
	
	public void unlockTutorial4FreeItem()
	{
		_scriptShopItemManager.unlockFreeShopItem();
	}
	
	/// <summary>
	/// Re-enables both shop close buttons in one assignment.
	/// </summary>
	public void enableShopClose()
	{
		_scriptShopItemManager.btnShopClose1.isEnabled = _scriptShopItemManager.btnShopClose2.isEnabled = true;
	}
	
	/// <summary>
	/// Returns from the boost panel to the first panel. It shows the friends list without
	/// rebuilding it, scrolls it with the same formula as updateLeaderboard and picks Next or Play2
	/// like setFirstPanelButtons.
	/// </summary>
	public void backClicked()
	{	
		if(!animatingMenus)
		{
			animatingMenus = true;
			
			PanelBoosts.GetComponent<UIPanel>().widgetsAreStatic = true;
			
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
			Plugin.sendFlurry("Stats", flurryParams);
			
			NGUITools.SetActive(PanelFirst, true);
			
			NGUITools.SetActive(groupFacebookWaiting, false);
			NGUITools.SetActive(panelFacebookFriends, true);
			
			panelFacebookFriends.GetComponent<UIDraggablePanel>().ResetPosition();
			float rowHeight = gridFacebookFriends.GetComponent<UIGrid>().cellHeight;
			if(playerRanking > 2)
			{
				panelFacebookFriends.GetComponent<UIDraggablePanel>().MoveRelative(new Vector3(0, rowHeight * (playerRanking - 2), 0));
			}
			
			if (_scriptLevelManager.generalLevel >= GlobalVars.BOOSTS_UNLOCKED_LEVEL)
			{
				NGUITools.SetActive(buttonNext, true);
				NGUITools.SetActive(buttonPlay2, false);
			}
			else
			{
				NGUITools.SetActive(buttonPlay2, true);
				NGUITools.SetActive(buttonNext, false);
			}
			
			StartCoroutine("toSlide1");
		}
	}
	
	/// <summary>
	/// Plays both slides in reverse; the boost panel disables itself after reversing, and the wait
	/// uses the first panel's clip length before clearing animatingMenus and setting view 0.
	/// </summary>
	private IEnumerator toSlide1()
	{
		AudioController.Play("swoosh");
		ActiveAnimation.Play(PanelBoosts.animation, "MoveRightToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		ActiveAnimation.Play(PanelFirst.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(PanelFirst.animation.clip.length);
		
		animatingMenus = false;
		
		currentView = 0;
	}
	
	//Social buttons
	public void watchReplayClicked()
	{
		// Plays the last recording only when recording is enabled and none is running now.
		if(_scriptGameAreaSinglePlayer.generalRecord == 1 && !Everyplay.SharedInstance.IsRecording())
		{
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			Plugin.sendFlurry("Everyplay_Watch", flurryParams);
			
			Everyplay.SharedInstance.PlayLastRecording();
		}
	}
	
	/// <summary>
	/// Shares the score through a feed dialog. After a game it shares a new high score or the last
	/// score; before any game it shares the saved high score. The local caption is sent as the
	/// dialog's "name" and the local name as its "caption".
	/// </summary>
	public void shareFacebookClicked(btnGeneral scriptButtonClicked)
	{
		clickedButtonToDisable = scriptButtonClicked;
		loggingIn = false;
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		
		string name = string.Empty;
		string caption = string.Empty;
		string picture = string.Empty;
		
		// oneGamePlayed separates the last game's result from the stored high score; newHighScore
		// picks the high-score text and picture.
		if(_scriptGameAreaSinglePlayer.oneGamePlayed)
		{
			if(_scriptGameAreaSinglePlayer.newHighScore)
			{
				caption = Localization.Localize("New high score!");
				name = Localization.Localize("fbNewHighscoreStart") + " " + _scriptGameAreaSinglePlayer.stats1PM2HighScore + Localization.Localize("fbNewHighscoreEnd");
				picture = "mm-fb-highscore.png";
				
				flurryParams.Add("Score",  _scriptGameAreaSinglePlayer.stats1PM2HighScore.ToString());
				flurryParams.Add("New Highscore",  "1");
			}
			else
			{
				caption = "Mystic Marbles " + Localization.Localize("Score");
				name = Localization.Localize("fbScoreStart") + " " + _scriptGameAreaSinglePlayer.score + Localization.Localize("fbScoreEnd");
				picture = "mm-fb-score.png";
				
				flurryParams.Add("Score",  _scriptGameAreaSinglePlayer.score.ToString());
			}
		}
		else
		{
			caption = "Mystic Marbles " + Localization.Localize("titleHighScore");
			name = Localization.Localize("fbHighscoreStart") + " " + _scriptGameAreaSinglePlayer.stats1PM2HighScore + Localization.Localize("fbHighscoreEnd");
			picture = "mm-fb-highscore.png";
			
			flurryParams.Add("Score",  _scriptGameAreaSinglePlayer.stats1PM2HighScore.ToString());
			flurryParams.Add("Highscore",  "1");
		}
		
		Plugin.sendFlurry("FB_Share_Score", flurryParams);
		
		Dictionary<string,string> parameters = new Dictionary<string,string> { 
			{ "name", caption }, 
			{ "caption", name },
			{ "link", "http://www.facebook.com/examplegamepage"},
			{ "picture", "http://www.gamesite.example/" + picture},
		};
		
		FacebookCombo.showDialog("stream.publish", parameters);
	}
	
	/// <summary>
	/// Shares the current level through the same feed dialog; completion comes back through
	/// facebookDialogCompeletedEvent.
	/// </summary>
	public void shareFacebookLevelUpClicked(btnGeneral scriptButtonClicked)
	{
		clickedButtonToDisable = scriptButtonClicked;
		loggingIn = false;
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		Plugin.sendFlurry("FB_Share_LevelUp", flurryParams);
		
		string caption = Localization.Localize("titlePopupLevelUp");
		string name = Localization.Localize("fbLevelupStart") + " " + _scriptLevelManager.generalLevel + " " + Localization.Localize("fbLevelupEnd");
		
		Dictionary<string,string> parameters = new Dictionary<string,string> { 
			{ "name", caption }, 
			{ "caption", name },
			{ "link", "http://www.facebook.com/examplegamepage"},
			{ "picture", "http://www.gamesite.example/mm-fb-logo.png"}
		};
		
		FacebookCombo.showDialog("stream.publish", parameters);
	}
	
	/// <summary>
	/// Opens an app request dialog addressed to one friend; isFacebookInviting makes the completion
	/// handler send the invite analytics event.
	/// </summary>
	public void inviteFacebookClicked(string facebookUserID, btnGeneral scriptButtonClicked)
	{
		clickedButtonToDisable = scriptButtonClicked;
		loggingIn = false;
		isFacebookInviting = true;
		
		string caption = Localization.Localize("tutorial74");
		string name = Localization.Localize("fbInviteTitle")+ " " + Localization.Localize("fbInviteText");
		
		Dictionary<string,string> parameters = new Dictionary<string,string> { 
			{ "title", caption }, 
			{ "message", name },
			{ "to", facebookUserID }
		};
		
		FacebookCombo.showDialog("apprequests", parameters);
	}
	
	/// <summary>
	/// Posts the saved high score to one friend's feed; isFacebookBragging makes the completion
	/// handler send the brag analytics event.
	/// </summary>
	public void bragFacebookClicked(string facebookUserID, btnGeneral scriptButtonClicked)
	{
		clickedButtonToDisable = scriptButtonClicked;
		loggingIn = false;
		isFacebookBragging = true;
		
		string caption = Localization.Localize("fbBragTitle");
		string name = Localization.Localize("fbHighscoreStart") + " " + _scriptGameAreaSinglePlayer.stats1PM2HighScore + Localization.Localize("fbHighscoreEnd");
		
		Dictionary<string,string> parameters = new Dictionary<string,string> { 
			{ "name", caption }, 
			{ "caption", name },
			{ "link", "http://www.facebook.com/examplegamepage"},
			{ "picture", "http://www.gamesite.example/mm-fb-brag.png"}, 
			{ "to", facebookUserID }
		};
		
		FacebookCombo.showDialog("stream.publish", parameters);
	}
	
	public void shareGameCenterClicked()
	{
	}
	
	/// <summary>
	/// Without a Twitter login the login dialog is shown and twitterLoginSucceeded then calls
	/// tweetScore; with a login the score is tweeted at once.
	/// </summary>
	public void shareTwitterClicked(btnGeneral scriptButtonClicked)
	{
		clickedButtonToDisable = scriptButtonClicked;
		
		if(!TwitterCombo.isLoggedIn()) 
		{
			TwitterCombo.showLoginDialog();
		} 
		else 
		{
			tweetScore();
		}
	}
	
	/// <summary>
	/// Logged in, the level-up tweet is sent at once; otherwise the login dialog is shown and its
	/// success handler calls tweetScore.
	/// </summary>
	public void shareTwitterLevelUpClicked(btnGeneral scriptButtonClicked)
	{
		clickedButtonToDisable = scriptButtonClicked;
		
		if(!TwitterCombo.isLoggedIn()) 
		{
			TwitterCombo.showLoginDialog();
		} 
		else 
		{
			tweetLevelUp();
		}
	}
	
	/// <summary>
	/// Builds the score tweet with the same three cases as shareFacebookClicked and sends the
	/// matching analytics event; the post only goes out when canUseTweetSheet is false, and success
	/// comes back through twitterPostSucceeded.
	/// </summary>
	public void tweetScore()
	{
		loggingIn = false;
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		
		string message = string.Empty;
		
		if(_scriptGameAreaSinglePlayer.oneGamePlayed)
		{
			if(_scriptGameAreaSinglePlayer.newHighScore)
			{
				message = Localization.Localize("twitterNewHighscoreStart") + " " + _scriptGameAreaSinglePlayer.stats1PM2HighScore + Localization.Localize("twitterNewHighscoreEnd");
				
				flurryParams.Add("Score",  _scriptGameAreaSinglePlayer.stats1PM2HighScore.ToString());
				flurryParams.Add("New Highscore",  "1");
			}
			else
			{
				message = Localization.Localize("twitterScoreStart") + " " + _scriptGameAreaSinglePlayer.score + Localization.Localize("twitterScoreEnd");
				flurryParams.Add("Score",  _scriptGameAreaSinglePlayer.score.ToString());
			}
		}
		else
		{
			message = Localization.Localize("twitterHighscoreStart") + " " + _scriptGameAreaSinglePlayer.stats1PM2HighScore + Localization.Localize("twitterHighscoreEnd");
			
			flurryParams.Add("Score",  _scriptGameAreaSinglePlayer.stats1PM2HighScore.ToString());
			flurryParams.Add("Highscore",  "1");
		}
		
		Plugin.sendFlurry("Twitter_Share_Score", flurryParams);
		
		if(!canUseTweetSheet)
		{
			TwitterCombo.postStatusUpdate(message);
		}
	}
	
	/// <summary>
	/// Builds the level-up tweet and, as in tweetScore, posts it only when canUseTweetSheet is
	/// false.
	/// </summary>
	public void tweetLevelUp()
	{
		loggingIn = false;
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		Plugin.sendFlurry("Twitter_Share_LevelUp", flurryParams);
		
		string message = Localization.Localize("twitterLevelupStart") + " " + _scriptLevelManager.generalLevel + " " + Localization.Localize("twitterLevelupEnd");
		
		if(!canUseTweetSheet)
		{
			TwitterCombo.postStatusUpdate(message);
		}
	}
	
	
	/// <summary>
	/// Fades the window overlay in and slides the pause panel up; the fade's end calls pauseFaded.
	/// </summary>
	public void pauseGame()
	{
		blackWindowsFadeIn("pauseFaded");
		
		NGUITools.SetActive(PanelPause, true);
		ActiveAnimation.Play(PanelPause.animation, "animBottomToCenterPause", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	/// <summary>
	/// Slides the pause panel down and fades the overlay out; blackWindowsFadeOutDone resumes the
	/// game when gameState is 2.
	/// </summary>
	public void unPauseGame()
	{
		ActiveAnimation.Play(PanelPause.animation, "animBottomToCenterPause", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		blackWindowsFadeOut();
	}
	#endregion
	
	#region Black backgrounds management
	/// <summary>
	/// Fades the window overlay from fully transparent to the 80 percent tint and then calls the
	/// method named by action. Reset rewinds the tween so it always plays from its start even if an
	/// earlier fade was interrupted.
	/// </summary>
	public void blackWindowsFadeIn(string action)
	{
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
	
	/// <summary>
	/// Tween callback: the faded-in overlay stops moving, so it is marked static.
	/// </summary>
	void pauseFaded()
	{
		PanelBlackWindows.GetComponent<UIPanel>().widgetsAreStatic = true;
	}
	
	/// <summary>
	/// Reverses blackWindowsFadeIn; blackWindowsFadeOutDone runs at the end.
	/// </summary>
	public void blackWindowsFadeOut()
	{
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
	/// Hides the window overlay once it is transparent and unpauses the game when gameState is 2,
	/// so resuming waits for the overlay to clear.
	/// </summary>
	void blackWindowsFadeOutDone()
	{
		NGUITools.SetActive(PanelBlackWindows, false);
		PanelBlackWindows.GetComponent<UIPanel>().widgetsAreStatic = true;
		
		if(_scriptGameAreaSinglePlayer.gameState == 2)
		{
			_scriptGameAreaSinglePlayer.unPause();
		}
	}
	
	/// <summary>
	/// Same as blackWindowsFadeIn for the popup overlay; action names the method that opens or
	/// animates the window placed on top.
	/// </summary>
	public void blackPopupFadeIn(string action)
	{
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
	
	void popupFaded()
	{
		PanelBlackPopup.GetComponent<UIPanel>().widgetsAreStatic = true;
	}
	
	/// <summary>
	/// Fades the popup overlay back to transparent; action names the close method, which hides the
	/// overlay and clears animatingMenus.
	/// </summary>
	public void blackPopupFadeOut(string action)
	{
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
	/// Fades the full-screen transition from opaque to transparent to reveal the scene, then calls
	/// blackTransitionFadeInDone.
	/// </summary>
	public void blackTransitionFadeIn()
	{
		blackTransition.GetComponent<TweenColor>().from = GlobalVars.COLOR_FULL;
		blackTransition.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
		
		blackTransition.GetComponent<TweenColor>().callWhenFinished = "blackTransitionFadeInDone";
		blackTransition.GetComponent<TweenColor>().enabled = true;
		blackTransition.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKTRANSITIONFADE;
		blackTransition.GetComponent<TweenColor>().Reset();
		
		NGUITools.SetActive(blackTransition, true);
		blackTransition.GetComponent<TweenColor>().Play(true);
	}
	
	/// <summary>
	/// Starts tutorial four if due, hides the transition panel and brings the gems and level bars
	/// into view.
	/// </summary>
	public void blackTransitionFadeInDone()
	{
		if(okToStartTutorial4())
		{
			startTutorial4();
		}
		
		NGUITools.SetActive(PanelBlackTransition, false);
		PanelBlackTransition.GetComponent<UIPanel>().widgetsAreStatic = true;
		
		ActiveAnimation.Play(PanelGemsTopRight.animation , "animTopRightGems", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		ActiveAnimation.Play(PanelMagicPointsTopLeft.animation , "animTopLeftLevels", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	/// <summary>
	/// Tutorial variant of the reveal: the first panel and window overlay are hidden first so only
	/// the tutorial shows, and the end callback just hides the transition panel.
	/// </summary>
	public void blackTransitionTutorialFadeIn()
	{
		NGUITools.SetActive(PanelFirst, false);
		NGUITools.SetActive(PanelBlackWindows, false);
		
		blackTransition.GetComponent<TweenColor>().from = GlobalVars.COLOR_FULL;
		blackTransition.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
		
		blackTransition.GetComponent<TweenColor>().callWhenFinished = "blackTransitionTutorialFadeInDone";
		blackTransition.GetComponent<TweenColor>().enabled = true;
		blackTransition.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKTRANSITIONFADE;
		blackTransition.GetComponent<TweenColor>().Reset();
		
		NGUITools.SetActive(blackTransition, true);	
		blackTransition.GetComponent<TweenColor>().Play(true);
	}
	
	public void blackTransitionTutorialFadeInDone()
	{
		NGUITools.SetActive(PanelBlackTransition, false);
		PanelBlackTransition.GetComponent<UIPanel>().widgetsAreStatic = true;
	}
	
	/// <summary>
	/// Fades the transition to opaque; blackTransitionFadeOutDone then loads the next scene, so
	/// anything started after this call runs only until that load.
	/// </summary>
	public void blackTransitionFadeOut()
	{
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
	/// Collects garbage before the scene change, then loads either the single-player scene again
	/// (when restartScene was set, clearing it) or the main menu.
	/// </summary>
	public void blackTransitionFadeOutDone()
	{
		GC.Collect();
		
		if(restartScene)
		{
			restartScene = false;
			Application.LoadLevel("1playerNew");
		}
		else
		{
			Application.LoadLevel("MainMenuNew");
		}
	}
	#endregion
	
	#region Logic handling
	/// <summary>
	/// Starts the first game after the tutorial: showTopRightUI(true) shows the top-right group
	/// with the rival hidden, and the game starts immediately without the panel slide.
	/// </summary>
	public void StartGamePlayAfterTutorial()
	{
		NGUITools.SetActive(buttonPause, true);
		showTopRightUI(true);
		
		blackWindowsFadeOut();
		gameIsStarting = false;
		_scriptGameAreaSinglePlayer.startTheGame();
	}
	
	/// <summary>
	/// Starts a normal game. gameIsStarting is set before the leaderboard coroutines are stopped so
	/// callbacks still in flight see it; StopCoroutine with a string only stops coroutines started
	/// with that string, which is why they are started by name.
	/// </summary>
	public void StartGamePlay()
	{
		gameIsStarting = true;
		StopCoroutine("updateLeaderboard");
		StopCoroutine("waitForLeaderboardResponse");
		StopCoroutine("GetLeaderboardsFromServer");
		
		AudioController.Play("swoosh");
		
		txtGems.text = _scriptShopItemManager.generalGems.ToString();
		// The top bars slide out and deactivate after reversing; blackTransitionFadeInDone and
		// animEndGame1 bring them back.
		ActiveAnimation.Play(PanelGemsTopRight.animation, "animTopRightGems", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		ActiveAnimation.Play(PanelMagicPointsTopLeft.animation, "animTopLeftLevels", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		
		StartCoroutine("animateWindowFadeOut");
		
		blackWindowsFadeOut();
		
		NGUITools.SetActive(buttonPause, true);
		
		showTopRightUI(false);
	}
	
	/// <summary>
	/// firstGame true shows the top-right group with the rival hidden; false shows both.
	/// </summary>
	private void showTopRightUI(bool firstGame)
	{
		if(!firstGame)
		{
			NGUITools.SetActive(GroupTopRightUI, true);
			
			NGUITools.SetActive(rival, true);
		}
		else
		{
			NGUITools.SetActive(GroupTopRightUI, true);
			NGUITools.SetActive(rival, false);
		}
	}
	
	/// <summary>
	/// Slides out whichever panel is showing (the boost panel at or above BOOSTS_UNLOCKED_LEVEL,
	/// the first panel below it), clears the leaderboard, puts both panels back at PanelBoostsPos,
	/// waits a second and starts the game.
	/// </summary>
	private IEnumerator animateWindowFadeOut()
	{
		AudioController.Play("swoosh");
		
		if (_scriptLevelManager.generalLevel >= GlobalVars.BOOSTS_UNLOCKED_LEVEL)
		{
			PanelBoosts.GetComponent<UIPanel>().widgetsAreStatic = true;
			ActiveAnimation.Play(PanelBoosts.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
			yield return new WaitForSeconds(PanelBoosts.animation.clip.length);
		} 
		else 
		{
			ActiveAnimation.Play(PanelFirst.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
			yield return new WaitForSeconds(PanelFirst.animation.clip.length);
		}
		
		clearLeaderboard();
		
		yield return new WaitForSeconds(0.1f);
		PanelBoosts.transform.position = PanelBoostsPos;
		PanelFirst.transform.position = PanelBoostsPos;
		yield return new WaitForSeconds(1f);
		
		// Cleared just before the game starts, so the leaderboard guards stay active during the
		// whole slide-out.
		gameIsStarting = false;
		_scriptGameAreaSinglePlayer.startTheGame();
	}
	
	/// <summary>
	/// Runs when a game ends: stops recording, uploads the score when connected, resets boosts when
	/// required, fills the end screen and rebuilds the first panel. The first game after tutorial
	/// one goes to tutorial phase 3; every other game runs the end-of-game animation.
	/// </summary>
	public void EndGamePlay()
	{
		stopEveryplayRecording();
		
		// Set here so that any menu opened during the end-of-game count calls stopCalculations and
		// finishes it first.
		animatingCalculations = true;
		
		PanelFirst.transform.position = PanelBoostsPos;
		
		if(_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer() && _scriptServerHandler.hasFacebookId() && _scriptServerHandler.hasPlayerId())
		{
			StartCoroutine("UploadScoreToServer");
		}
		
		// Boosts are cleared when generalRenewAmulets is 0 or a reset was requested, and the boost
		// price is set back to 0.
		if(_scriptGameAreaSinglePlayer.generalRenewAmulets == 0 || resetBoostsAfterGameEnds)
		{
			_scriptBoostItemHandler.selectedBoost1 = _scriptBoostItemHandler.selectedBoost2 = _scriptBoostItemHandler.selectedBoost3 = -1;
			_scriptBoostItemHandler.labelPrice.GetComponent<UILabel>().text = "0";
			_scriptBoostItemHandler.boostPrice = 0;
			resetBoostsAfterGameEnds = false;
		}
		
		//finalize game
		NGUITools.SetActive(PanelFirst, true);
		
		txtGameEndScore.text = _scriptGameAreaSinglePlayer.score.ToString();
		// The end screen first shows bonus gems plus the mission set reward; animEndGameContinued
		// may double the bonus part.
		txtGameEndGems.text = string.Empty + (_scriptGameAreaSinglePlayer.amountBonusGems+_scriptMissionManager.missionSetRewardGems);
		
		updateStatsWindow();
		
		hideBottombar();
		NGUITools.SetActive(buttonPause, false);
		NGUITools.SetActive(GroupTopRightUI, false);
		
		// The thumbnail loads only when Everyplay is supported and a path arrived through
		// ThumbnailReadyAtFilePath.
		if(Everyplay.SharedInstance.IsSupported()  && EveryplayThumbnailPath != string.Empty)
		{
			Everyplay.SharedInstance.LoadThumbnailFromFilePath(EveryplayThumbnailPath, EveryplayThumbnailSuccess, EveryplayThumbnailFailed);
		}
		
		if(_scriptGameAreaSinglePlayer.firstGameAfterTutorial1)
		{
			_scriptGameAreaSinglePlayer.firstGameAfterTutorial1 = false;
			_scriptTutorial.initTutorialPhase(3);
		}
		else
		{
			StartCoroutine("animEndGame1");
		}
	}
	
	/// <summary>
	/// Sets the end-screen title and score texts, slides the first panel in, brings the top bars
	/// back after 0.25 s and then chains into animEndGame2.
	/// </summary>
	private IEnumerator animEndGame1()
	{
		if(_scriptGameAreaSinglePlayer.generalRecord == 1)
		{		
			buttonGameEndShareEveryplay.SetActive(true);
			localizeReplay.key = "Watch replay";
			localizeReplay.Localize();
		}
		
		txtGameEndTitle.key = "Time Up!";
		txtGameEndTitle.Localize();
		
		// The score title key switches between the new-high-score and plain score texts before
		// Localize applies it.
		if(_scriptGameAreaSinglePlayer.newHighScore)
		{
			txtGameEndTitleScore.GetComponent<UILocalize>().key = "New high score!";
		}
		else
		{
			txtGameEndTitleScore.GetComponent<UILocalize>().key = "Score";
		}
		txtGameEndTitleScore.GetComponent<UILocalize>().Localize();
		
		yield return new WaitForSeconds(0.1f);
		AudioController.Play("swoosh");
		ActiveAnimation.Play(PanelFirst.animation, "MoveRightToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(0.25f);
		ActiveAnimation.Play(PanelMagicPointsTopLeft.animation , "animTopLeftLevels", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		ActiveAnimation.Play(PanelGemsTopRight.animation, "animTopRightGems", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		PanelFirst.GetComponent<UIPanel>().widgetsAreStatic = false;
		
		StartCoroutine("animEndGame2");
	}
	
	/// <summary>
	/// Entry point for running the end-of-game animation after tutorial phase 3 replaced it in
	/// EndGamePlay.
	/// </summary>
	public void firstGameCompleted()
	{
		StartCoroutine("animEndGame1");
	}
	
	/// <summary>
	/// After a second, flashes the high-score title through 16 colours, 0.05 s apart with a final
	/// 0.5 s hold (1.25 s in all), when the score is a new high score, then animates the level
	/// points. Each check of calculationsSkipped lets stopCalculations end it early.
	/// </summary>
	public IEnumerator animEndGame2()
	{
		if(calculationsSkipped)
		{
			calculationsSkipped = false;
			yield break;
		}
		
		yield return new WaitForSeconds(1f);
		
		if(calculationsSkipped)
		{
			calculationsSkipped = false;
			yield break;
		}
		
		if(_scriptGameAreaSinglePlayer.newHighScore)
		{
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)240/255, (float)186/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)231/255, (float)117/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)191/255, (float)255/255, (float)113/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)255/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);
			
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)230/255, (float)149/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)231/255, (float)117/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)191/255, (float)255/255, (float)113/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)255/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);
			
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)230/255, (float)149/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)231/255, (float)117/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)191/255, (float)255/255, (float)113/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)255/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);

			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)230/255, (float)149/255, (float)255/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)255/255, (float)231/255, (float)117/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)191/255, (float)255/255, (float)113/255);
			yield return new WaitForSeconds(0.05f);
			txtGameEndTitleScore.GetComponent<UILabel>().color = new Color((float)240/255, (float)186/255, (float)255/255);
			yield return new WaitForSeconds(0.5f);
		}
		
		// The points added are the game score plus the mission set reward points, cast to ulong
		// for LevelManager.
		if(calculationsSkipped)
		{
			calculationsSkipped = false;
			yield break;
		}
		
		//animate player level points
		yield return StartCoroutine(_scriptLevelManager.animateMagicPointIncrease((ulong)(_scriptGameAreaSinglePlayer.score + _scriptMissionManager.missionSetRewardPoints), true, true));
	}
	
	/// <summary>
	/// Counts the earned gems into the end screen and the top-right gem total, runs the mission
	/// checks, returns gameState to 0 and then either starts tutorial four, shows an ad or syncs
	/// with the server, in that order of priority.
	/// </summary>
	public IEnumerator animEndGameContinued()
	{
		int dblr = 0;
		// "dblr" set to 1 turns on the gem doubler effect.
		dblr = ES2.Exists("dblr") ? ES2.Load<int>("dblr") : 0;
		
		if(calculationsSkipped)
		{
			calculationsSkipped = false;
			yield break;
		}
		
		yield return new WaitForSeconds(1f);
		
		if(calculationsSkipped)
		{
			calculationsSkipped = false;
			yield break;
		}
		
		
		// With the doubler the bonus gems count twice and the mission reward once: 40 bonus gems
		// and a reward of 10 give 90, against 50 without it.
		if(dblr == 1)
		{
			gameEndFxDoubler.transform.gameObject.SetActive(true);
			gameEndFxDoubler.Play();
			
			yield return new WaitForSeconds(0.25f);
			
			NGUITools.SetActive(spriteGameEndGems, false);
			NGUITools.SetActive(spriteGameEndGemsDoubler, true);
				
			yield return new WaitForSeconds(1.5f);
			
			int earnedGemsDbl = (_scriptGameAreaSinglePlayer.amountBonusGems * 2);
			if(_scriptMissionManager.missionSetRewardGems > 0)
			{
				earnedGemsDbl += _scriptMissionManager.missionSetRewardGems;
			}
			txtGameEndGems.text = earnedGemsDbl.ToString();
			
			yield return new WaitForSeconds(1f);
			
			if(calculationsSkipped)
			{
				calculationsSkipped = false;
				yield break;
			}
			
			// The end-screen counter runs alongside, while the top-right counter is waited on. It
			// counts from generalGems minus the earned amount up to generalGems, so generalGems
			// must already include this game's gems.
			StartCoroutine(_scriptShopItemManager.gemCounterAnimator(earnedGemsDbl, 0, GameEndGems));
			
			if(calculationsSkipped)
			{
				calculationsSkipped = false;
				yield break;
			}
			
			yield return StartCoroutine(_scriptShopItemManager.gemCounterAnimator(_scriptShopItemManager.generalGems - earnedGemsDbl, _scriptShopItemManager.generalGems, GemsTopRight));
		} 
		else 
		{
			int finalGems = _scriptGameAreaSinglePlayer.amountBonusGems;
			if(_scriptMissionManager.missionSetRewardGems > 0)
			{
				finalGems += _scriptMissionManager.missionSetRewardGems;
			}
			
			if(calculationsSkipped)
			{
				calculationsSkipped = false;
				yield break;
			}
			
			StartCoroutine(_scriptShopItemManager.gemCounterAnimator(finalGems, 0, GameEndGems));
			
			if(calculationsSkipped)
			{
				calculationsSkipped = false;
				yield break;
			}
			
			yield return StartCoroutine(_scriptShopItemManager.gemCounterAnimator(_scriptShopItemManager.generalGems - finalGems, _scriptShopItemManager.generalGems, GemsTopRight));
		}
		
		// Mission rewards are zeroed here so they are not counted again the next game.
		endGameMissionsChecks();
		
		animatingCalculations = false;
		_scriptGameAreaSinglePlayer.gameState = 0;
		
		if(okToStartTutorial4())
		{
			startTutorial4();
		} 
		else if(_scriptAdScript.okToShowAd(false) && !connectingToServer && gamesBeforeAds <= 0)
		{
			if(_scriptAdScript.showAd())
			{
				gamesBeforeAds = GlobalVars.GAMES_BETWEEN_ADS;
				ES2.Save(gamesBeforeAds, "ga");
			}
		}
		else if(_scriptServerHandler.okToSync() && !loggingIn && !_scriptShopItemManager.makingInAppPurchase && !connectingToServer)
		{
			StartCoroutine("serverInitUser");
		}
	}
	
	/// <summary>
	/// Clears both mission set rewards and loads a new mission set once all three missions are
	/// complete; shared by the normal and the skipped end of game.
	/// </summary>
	private void endGameMissionsChecks()
	{
		_scriptMissionManager.missionSetRewardGems = _scriptMissionManager.missionSetRewardPoints = 0;
		
		if(_scriptMissionManager.completedMission1 && _scriptMissionManager.completedMission2 && _scriptMissionManager.completedMission3)
		{
			_scriptMissionManager.loadActiveMissions(true);
		}
	}
	
	/// <summary>
	/// Tutorial four is due when tutorial three is done, tutorial four is not, tutorialActive is
	/// not 100, and the player has played at least the target number of games.
	/// </summary>
	private bool okToStartTutorial4()
	{
		if(_scriptTutorial.tutorial3Complete == 1 && _scriptTutorial.tutorial4Complete == 0 && _scriptTutorial.tutorialActive != 100 && _scriptTutorial.playedGamesBeforeTutorial4 >= _scriptTutorial.targetGamesBeforeTutorial4)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Clears animatingMenus because the calling handler set it and no animation will clear it,
	/// locks the first panel and starts tutorial phase 5.
	/// </summary>
	private void startTutorial4()
	{
		animatingMenus = false;
		disableFirstPanelButtons();
		_scriptTutorial.initTutorialPhase(5);
	}
	
	/// <summary>
	/// Waits 0.1 s before refreshing the progress bar and gem text, after a skipped count has
	/// stopped its coroutines.
	/// </summary>
	private IEnumerator waitAndUpdateBars()
	{
		yield return new WaitForSeconds(0.1f);
		_scriptLevelManager.initProgressBar();
		_scriptShopItemManager.initGemText();
	}
	
	/// <summary>
	/// Cuts the end-of-game count short: sets calculationsSkipped for the coroutines still waiting,
	/// stops both by name, shows the final score with 0 gems on the end screen, runs the mission
	/// checks and may show an ad. It does nothing unless animatingCalculations is set.
	/// </summary>
	public void stopCalculations()
	{
		if(animatingCalculations)
		{
			calculationsSkipped = true;
			StopCoroutine("animEndGame2");
			StopCoroutine("animEndGameContinued");
			txtGameEndScore.text = _scriptGameAreaSinglePlayer.score.ToString();
			txtGameEndGems.text = "0";
			
			endGameMissionsChecks();
			
			animatingCalculations = false;
			
			// Same ad rule as animEndGameContinued, except that a due tutorial four suppresses the
			// ad here without being started.
			if(!okToStartTutorial4() && _scriptAdScript.okToShowAd(false) && !connectingToServer && gamesBeforeAds <= 0)
			{
				if(_scriptAdScript.showAd())
				{
					gamesBeforeAds = GlobalVars.GAMES_BETWEEN_ADS;
					ES2.Save(gamesBeforeAds, "ga");
				}
			}
			
			StartCoroutine("waitAndUpdateBars");
		}
	}
	#endregion
	
	#region Rivals
	/// <summary>
	/// Moves the rival up one place when the player beats it: playerRanking drops by one and the
	/// badge slides 200 units right in 0.5 s, after which animRivalFadeOutComplete loads the next
	/// rival. Nothing happens at rank 1.
	/// </summary>
	public void rivalBeaten()
	{
		if(!rivalAnimating && playerRanking > 1)
		{
			rivalAnimating = true;
			playerRanking--;
			
			AudioController.Play("swoosh");	
			LeanTween.moveLocal(rival, new Vector3(rival.transform.localPosition.x+200, rival.transform.localPosition.y, rival.transform.localPosition.z), 0.5f, new object[] {
				"useEstimatedTime", false, "ease", LeanTweenType.easeInCubic, "onComplete", "animRivalFadeOutComplete", "onCompleteTarget", gameObject
			});
		}
	}
	
	private void animRivalFadeInComplete()
	{
		rivalAnimating = false;
	}
	
	private void animRivalFadeOutComplete()
	{
		updateRival(true);
	}
	
	/// <summary>
	/// Sets the rival badge. At rank 1 it shows the player's own photo, with an empty score while
	/// animating or the saved high score otherwise. At any other rank it shows the scoreTable entry
	/// one place above the player, so with playerRanking 4 it shows the third entry of the sorted
	/// table.
	/// </summary>
	private void updateRival(bool animate)
	{
		if(playerRanking == 1)
		{
			rivalThumbnail.GetComponent<UITexture>().material.mainTexture = playerProfilePhoto as Texture;
			
			if(animate)
			{
				rivalScore.GetComponent<UILabel>().text = string.Empty;
				_scriptGameAreaSinglePlayer.rivalScore = 0;
			} else {
				rivalScore.GetComponent<UILabel>().text = _scriptGameAreaSinglePlayer.stats1PM2HighScore.ToString();
				_scriptGameAreaSinglePlayer.rivalScore = _scriptGameAreaSinglePlayer.stats1PM2HighScore;
			}
		} 
		else 
		{
			//if on-server score
			int count = 0;
			// scoreTable is still in the descending order set by updateLeaderboard, so counting
			// entries from 1 matches the ranks shown in the grid.
			foreach (HighScore scr in scoreTable)
			{
				count++;
				
				if(count == playerRanking-1)
				{
					// Server entries use the cached Facebook photo; entries without a Facebook id
					// use the magician portrait.
					if(scr.fbid != string.Empty)
					{
						rivalThumbnail.GetComponent<UITexture>().material.mainTexture = facebookProfilePhotos[scr.fbid] as Texture2D;
					}
					else
					{
						rivalThumbnail.GetComponent<UITexture>().material.mainTexture = characterProfilePhotos[scr.magician] as Texture2D;
					}
					
					rivalScore.GetComponent<UILabel>().text = scr.score.ToString();
					_scriptGameAreaSinglePlayer.rivalScore = scr.score;
				}
			}
		}
		
		// Slides the badge back 200 units to the left; animRivalFadeInComplete then clears
		// rivalAnimating.
		if(animate)
		{
			AudioController.Play("swoosh");	
			LeanTween.moveLocal(rival, new Vector3(rival.transform.localPosition.x-200, rival.transform.localPosition.y, rival.transform.localPosition.z), 0.5f, new object[] {
				"useEstimatedTime", false, "ease", LeanTweenType.easeOutCubic, "onComplete", "animRivalFadeInComplete", "onCompleteTarget", gameObject
			});
		}
	}
	#endregion
	
	#region Transitions
	/// <summary>
	/// Shows the items a magician owns. Item ids run from 10001 plus 100 times the magician index,
	/// for GENERAL_MAGICIAN_ITEMS ids, and the slots wrap every GENERAL_MAGICIAN_ITEMS_PER_SET
	/// items. With 6 items and 3 per set, magician 1 checks ids 10101 to 10106 and uses slots 0, 1,
	/// 2, 0, 1, 2, so a later owned item overwrites the sprite of an earlier one in the same slot.
	/// </summary>
	private void setMagicianItems(int magician)
	{
		int itemStart = 0;
		GameObject[] currentItems = null;
		switch(magician)
		{
			case 0: itemStart = 10001; currentItems = magician0items; break;
			case 1: itemStart = 10101; currentItems = magician1items; break;
			case 2: itemStart = 10201; currentItems = magician2items; break;
			case 3: itemStart = 10301; currentItems = magician3items; break;
		}
		int itemEnd = itemStart + GlobalVars.GENERAL_MAGICIAN_ITEMS - 1;
		
		//mindig hide all items
		foreach(GameObject item in currentItems)
		{
			// Every slot is hidden first, so only owned items end up visible.
			item.SetActive(false);
		}
		
		int itemCounter = 0;
		
		int itemCount = 0;
		for(int i=itemStart;i<=itemEnd;i++)
		{
			// Item 10003 of magician 0 is also shown while tutorial four is in progress, even when
			// it is not owned.
			if(magician == 0 && i == 10003)
			{
				if((_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0) || (ES2.Exists("item"+i.ToString()) && ES2.Load<int>("item"+i.ToString())==1))
				{
					// Sprite names are built from the magician and the item's position in the
					// range, for example "1item4" for the fifth item of magician 1.
					currentItems[itemCounter].GetComponent<tk2dSprite>().SetSprite(magician + "item" + itemCount);
					currentItems[itemCounter].SetActive(true);
				}
			} else {
				if(ES2.Exists("item"+i))
				{
					if(ES2.Load<int>("item"+i)==1)
					{
						currentItems[itemCounter].GetComponent<tk2dSprite>().SetSprite(magician + "item" + itemCount);
						currentItems[itemCounter].SetActive(true);
					}
				}
			}
			
			itemCount++;
			if(itemCounter >= GlobalVars.GENERAL_MAGICIAN_ITEMS_PER_SET -1)
			{
				itemCounter = 0;
			} 
			else 
			{
				itemCounter++;
			}
		}
	
	}
	
	/// <summary>
	/// Prepares the in-game top area at game start: clears the black fade, sets the rival, reloads
	/// the multipliers, shows owned items, builds a random order of magicians and shows the first
	/// one with its background, camera colour and score multiplier.
	/// </summary>
	public void initTopbar()
	{
		BlackFullScreen.SetActive(false);
		_spriteBlackFullScreen.color = new Color(0, 0, 0, 0);
		
		updateRival(false);
		
		//Character vars
		currentCharacterIndex = -1;
		currentCharacter = -1;
		
		characterMultipliers = new int[GlobalVars.GENERAL_MAGICIANS];
		for(int s=0;s<characterMultipliers.Length;s++)
		{
			characterMultipliers[s] = ES2.Exists("multiplier"+s) ? ES2.Load<int>("multiplier"+s) : 0;
		}
		
		// During tutorial four the first magician's multiplier is raised by 1 for this game only;
		// the saved value is not changed.
		if(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
		{
			characterMultipliers[0] = characterMultipliers[0] + 1;
		}
		
		setMagicianItems(0);
		setMagicianItems(1);
		setMagicianItems(2);
		setMagicianItems(3);
		
		//shuffle character order
		characterOrder = null;
		// The order holds GENERAL_MAGICIANS times 5 entries and no two neighbours are equal; with
		// 4 magicians that is 20 entries such as 2, 0, 3, 0, 1 and so on.
		int[] tempCharacterOrder = new int[GlobalVars.GENERAL_MAGICIANS*5];
		
		bool randomDone = false;
		
		int randomPlayerIndex = -1;
		for(int i=0;i<tempCharacterOrder.Length;i++)
		{
			// Draws again until the value differs from the previous entry. The first entry is
			// forced to magician 0 during tutorial four.
			while(!randomDone)
			{
				randomPlayerIndex = UnityEngine.Random.Range(0, GlobalVars.GENERAL_MAGICIANS);
				if(i>0)
				{
					if(tempCharacterOrder[i-1] == randomPlayerIndex)
					{	
						randomDone = false;
					}
					else
					{
						tempCharacterOrder[i] = randomPlayerIndex;
						randomDone = true;
					}
				}
				else
				{
					if(_scriptTutorial.tutorialActive == 100 && _scriptTutorial.tutorial4Complete == 0)
					{
						randomPlayerIndex = 0;
					}
					
					tempCharacterOrder[i] = randomPlayerIndex;
					randomDone = true;
				}
			} randomDone = false; //change random vars after finding currect int
		}
		
		characterOrder = tempCharacterOrder;
		// currentCharacterIndex was just reset to -1, so this selects entry 0.
		currentCharacterIndex++;
		currentCharacter = characterOrder[currentCharacterIndex];
		
		magician0group.SetActive(false);
		magician1group.SetActive(false);
		magician2group.SetActive(false);
		magician3group.SetActive(false);
		
		magicianBackgroundSprite.SetSprite("bg" + currentCharacter);
		magicianBackground.SetActive(true);
		
		switch(currentCharacter)
		{
			case 0: magician0group.SetActive(true); break;
			case 1: magician1group.SetActive(true); break;
			case 2: magician2group.SetActive(true); break;
			case 3: magician3group.SetActive(true); break;
		}
		
		// The camera background colour comes from COLOR_CHARACTER_BACKGROUND indexed by the
		// current magician.
		Camera2DToolkit.camera.backgroundColor = GlobalVars.COLOR_CHARACTER_BACKGROUND[currentCharacter];
		
		//Character logic
		_scriptGameAreaSinglePlayer.magicianMultiplier = characterMultipliers[currentCharacter];
		// The game area is told the current magician's multiplier and recalculates its score
		// multiplier.
		_scriptGameAreaSinglePlayer.updateScoreMultiplier();
	}
	
	/// <summary>
	/// Switches magician behind a fade: the screen fades to black, fadeToBlackDone swaps the
	/// magician, then it fades back and fadeToColorDone applies the new multiplier.
	/// </summary>
	public void changeMagician()
	{
		BlackFullScreen.SetActive(true);
		LeanTween.value(gameObject, "backgroundFadeColor", 0f, 1f, GlobalVars.UI_TIME_MAGICIAN_BACKGROUND_FADE, new object[] {
			"useEstimatedTime", false, "onComplete", "fadeToBlackDone", "onCompleteTarget", gameObject
		});
		
		AudioController.Play("magician-change");
	}
	
	/// <summary>
	/// LeanTween value callback; only the alpha changes, from 0 to 1 on the way out and back to 0
	/// on the way in.
	/// </summary>
	private void backgroundFadeColor(float val)
	{
		_spriteBlackFullScreen.color = new Color(0, 0, 0, val);
	}
	
	/// <summary>
	/// At full black, hides the old magician group, advances to the next entry of characterOrder
	/// (wrapping to 0 after the last, so a game longer than the list repeats it), shows the new
	/// group and background, then starts the fade back.
	/// </summary>
	private void fadeToBlackDone()
	{
		switch(currentCharacter)
		{
			case 0: magician0group.SetActive(false); break;
			case 1: magician1group.SetActive(false); break;
			case 2: magician2group.SetActive(false); break;
			case 3: magician3group.SetActive(false); break;
		}
		
		if(currentCharacterIndex >= characterOrder.Length-1)
		{
			currentCharacterIndex = 0;
		}
		else
		{
			currentCharacterIndex++;
		}
		currentCharacter = characterOrder[currentCharacterIndex];
		magicianBackgroundSprite.SetSprite("bg" + currentCharacter);
		
		switch(currentCharacter)
		{
			case 0: magician0group.SetActive(true); break;
			case 1: magician1group.SetActive(true); break;
			case 2: magician2group.SetActive(true); break;
			case 3: magician3group.SetActive(true); break;
		}
		
		Camera2DToolkit.camera.backgroundColor = GlobalVars.COLOR_CHARACTER_BACKGROUND[currentCharacter];
		
		LeanTween.value(gameObject, "backgroundFadeColor", 1f, 0f, GlobalVars.UI_TIME_MAGICIAN_BACKGROUND_FADE, new object[] {
			"useEstimatedTime", false, "onComplete", "fadeToColorDone", "onCompleteTarget", gameObject
		});
	}
	
	/// <summary>
	/// The multiplier changes only once the fade has cleared, so the new magician is on screen
	/// before its multiplier takes effect.
	/// </summary>
	private void fadeToColorDone()
	{
		BlackFullScreen.SetActive(false);
		_scriptGameAreaSinglePlayer.magicianMultiplier = characterMultipliers[currentCharacter];
		_scriptGameAreaSinglePlayer.updateScoreMultiplier();
	}
	
	/// <summary>
	/// Brings the in-game gems bar in; hideBottombar plays the same clip in reverse and deactivates
	/// the bar afterwards.
	/// </summary>
	public void showBottombar()
	{
		ActiveAnimation.Play(ingameGems.animation, "ingameGems", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	private void hideBottombar()
	{
		ActiveAnimation.Play(ingameGems.animation, "ingameGems", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
	}
	#endregion
	
	#region Buy more time
	/// <summary>
	/// Opens the buy-more-time popup. The buy button stays disabled for a second before the popup
	/// appears and for the popup clip plus 0.5 s after it, so a tap left over from play cannot buy
	/// time; then the countdown starts.
	/// </summary>
	public IEnumerator animateWindowBuyMoreTime()
	{
		buttonBuyMoreTime.isEnabled = false;
		yield return new WaitForSeconds(1f);
		
		SliderMoreTime.sliderValue = 1f;
		labelMoreTimePrice.text = _scriptShopItemManager.extraTimePrice.ToString();
		NGUITools.SetActive(PanelBuyMoreTime, true);
		ActiveAnimation.Play(GroupBuyMoreTime.animation, "animPopup", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		
		yield return new WaitForSeconds(GroupBuyMoreTime.animation.clip.length + 0.5f);
		buttonBuyMoreTime.isEnabled = true;
		startTimeSlider();
	}
	
	/// <summary>
	/// Runs the slider from full to empty over timeBuyMoreSlider (3) seconds; when it ends,
	/// endBuyMoreTime closes the window and ends the game.
	/// </summary>
	public void startTimeSlider()
	{
		SliderMoreTime.sliderValue = 1f;
		tweenBuyMoreTimeSlider = LeanTween.value(gameObject, "decreaseBuyMoreTime", 1f, 0f, timeBuyMoreSlider, new object[] {
			"useEstimatedTime", false, "onComplete", "endBuyMoreTime", "onCompleteTarget", gameObject
		});
	}
	
	private void decreaseBuyMoreTime(float val)
	{
		SliderMoreTime.sliderValue = val;
	}
	
	private void endBuyMoreTime()
	{
		// Countdown ran out: same close path as the close button.
		StartCoroutine("animateCloseWindowBuyMoreTime");
	}
	
	public void closeBuyMoreTimeClicked()
	{
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
		flurryParams.Add("Gems", _scriptShopItemManager.generalGems.ToString());
		Plugin.sendFlurry("Extra_Time_Close", flurryParams);
		
		StartCoroutine("animateCloseWindowBuyMoreTime");
	}
	
	/// <summary>
	/// Cancels the countdown so it cannot fire again, clears buyingExtraTime, plays the popup away,
	/// then hides the panel and ends the game.
	/// </summary>
	private IEnumerator animateCloseWindowBuyMoreTime()
	{
		LeanTween.cancel(gameObject, tweenBuyMoreTimeSlider);
		_scriptShopItemManager.buyingExtraTime = false;
		ActiveAnimation.Play(GroupBuyMoreTime.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		
		yield return new WaitForSeconds(GroupBuyMoreTime.animation.clip.length);
		NGUITools.SetActive(PanelBuyMoreTime, false);
		
		_scriptGameAreaSinglePlayer.EndTheGame();
	}
	
	
	/// <summary>
	/// After a successful purchase, closes the popup the same way but continues the game with extra
	/// time instead of ending it, after a further one second.
	/// </summary>
	private IEnumerator animateBoughtExtraTime()
	{
		buttonBuyMoreTime.isEnabled = false;
		_scriptShopItemManager.buyingExtraTime = false;
		
		ActiveAnimation.Play(GroupBuyMoreTime.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		
		yield return new WaitForSeconds(GroupBuyMoreTime.animation.clip.length);
		NGUITools.SetActive(PanelBuyMoreTime, false);
		
		yield return new WaitForSeconds(1f);
		_scriptGameAreaSinglePlayer.ContinueWithExtraTime();
	}
	
	/// <summary>
	/// The countdown is cancelled before the purchase attempt so it cannot end the game during the
	/// purchase. When buyExtraTime returns false nothing more happens here; if the shop is opened
	/// meanwhile, CloseWindowShop restarts the countdown while buyingExtraTime is still set.
	/// </summary>
	public void buyExtraTimeClicked()
	{
		LeanTween.cancel(gameObject, tweenBuyMoreTimeSlider);
		AudioController.Play("button_click");
		if(_scriptShopItemManager.buyExtraTime())
		{
			AudioController.Play("cash-register");
			StartCoroutine("animateBoughtExtraTime");
		}
	}
	#endregion
	
	/// <summary>
	/// reverse true slides the gems panel away and deactivates it; false activates it and slides it
	/// in.
	/// </summary>
	public void GemsRightToCenter(bool reverse)
	{
		if(reverse)
		{
			ActiveAnimation.Play(PanelGemsTopRight.animation , "animTopRightGems", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		} 
		else 
		{
			ActiveAnimation.Play(PanelGemsTopRight.animation, "animTopRightGems", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		}
	}
}
