/*
 * Runs the main menu scene: it loads saved settings, swaps in the UI atlases and fonts for the
 * stored resolution prefix, and opens or closes the shop, profile, settings and credits panels
 * with animations and dimmed overlays. A single activeView number and the animatingMenus flag gate
 * most button handlers, so only one panel opens at a time and no new open starts while a close
 * animation runs. Facebook login, server sync through ServerHandler's initUser coroutine, UniRate
 * rating prompts and app pause/resume feed into the shared flags loggingIn, connectingToServer and
 * ratingGame, which also decide when a rating prompt or a resume-time sync is allowed. Almost
 * every user action also sends an analytics event through Plugin.sendFlurry, tagged with the
 * current level and usually the gem count.
 */
using UnityEngine;
using System.Collections;


public class MainMenu : MonoBehaviour
{
    public GameObject UIRootObject;
    
    public UIAtlas RefUIAtlas1;
    private UIAtlas uiAtlas1;
    public UIAtlas RefFontAtlas1;
    private UIAtlas fontAtlas1;
    public UIFont RefHoboSize2;
    public UIFont RefSignikaSize1;
    public UIFont RefSignikaSize2;
    
    public GameObject Level;
    private LevelManager _scriptLevelManager;
    public GameObject shopItemManager;
    private ShopItemManager _scriptShopItemManager;
    private ServerHandler _scriptServerHandler;
    public GameObject Missions;
    private MissionManager _scriptMissionManager;
    private AdScript _scriptAdScript;
    public GameObject PanelShop, panelShop1, panelShop2, PanelStatistics;
    public GameObject buttonsMainMenuPhone;
    public GameObject buttonFacebookConnect,buttonFacebookGems,buttonFacebookLabel1,buttonFacebookLabel2,buttonFacebookCheckmark;
    public GameObject windowBottomMenu;
    public GameObject butBottomMenuArrow;
    public GameObject groupGemsTopRight, bottomRightMenuBackground;
    public GameObject WindowProfileDraggableList;
    public UILabel txtProfileCurrentLevel, txtProfileCurrentPoints;
    public UISlider profileMagicPoints;
    public GameObject txtProfileStats1, txtProfileStats2, txtProfileStats3;	
    public GameObject PanelSettings, txtSelectedLanguage;
    public UISlider sliderVolumeFX, sliderVolumeMusic;
    public UICheckbox checkboxEveryplay;
    public UICheckbox checkboxRenewAmulets;
    public UILocalize labelFacebookLogIn;
    public GameObject buttonRestoreIAP, buttonGameCenter;
    public GameObject PanelCredits;
    public GameObject shopGrid1, shopGrid2, shopGrid3;
    private UIGrid grid1, grid2, grid3;
    public GameObject shopItemPrefab;
    public GameObject shopItemTitlePrefab;
    public GameObject PanelGemsTopRight, GemsTopRight;
    public UILabel txtGems;
    public GameObject bgTiles1, bgTiles2, title, marbles, hat, character;
    public GameObject animPanel, credits;
    public GameObject popupLevelUp, popupMessage, popupRate;
    public GameObject levelupIconLeft;
    public UILabel levelupIconLeftMultiplier;
    public GameObject levelupIconCenter;
    public UILabel levelupIconCenterTxt;
    public GameObject levelupIconRight;
    public UISprite levelupIconRightBg;
    public GameObject levelupIconRightGfx;
    public UISprite levelupIconRightGfxItem;
    public GameObject levelupIconRightTxt;
    public ParticleSystem popupLevelUpFX1,popupLevelUpFX2,popupLevelUpFX3,popupLevelUpFX4;
    public GameObject blackTransition;
    public GameObject blackWindows, blackPopups;
    public ParticleSystem particlesHat, particlesLevelUp;
    /// <summary>
    /// Which shop page is showing: 0 while the shop is closed, 1 for the first page, 2 for the
    /// second. addGemsClicked and the Escape handler read it, and animCloseMenu sets it back to 0.
    /// </summary>
    public int currentShopPanel = 0;
    private int generalRecord = 0;
    /// <summary>
    /// Mirrors the saved renew-amulets setting; 1 means on, and Awake defaults it to 1 when nothing
    /// is saved.
    /// </summary>
    private int generalRenewAmulets = 1;
    private int activeView = 0; // 0 ei paneeleita auki, 1 Shop, 2 Profile, 
    // 3 Settings, 4 Credits, 10 Multiplayer/GameCenter Not Available Popup
    
    private bool menuBottomOpen;
    /// <summary>
    /// Set while a menu close or a shop page switch is animating. The open handlers and
    /// bottomMenuClicked ignore clicks while it is set, and animCloseMenu, animateShopToPage1 and
    /// animateShopToPage2 clear it when they finish.
    /// </summary>
    private bool animatingMenus; 
    
    /// <summary>
    /// Resting positions of the two shop pages, captured in Awake so resetShopPanels can put both
    /// pages back after the slide animations have moved them.
    /// </summary>
    private Vector3 panelShop1pos=new Vector3(0,0,0), panelShop2pos=new Vector3(0,0,0);
    
    public GameObject PanelConnecting;
    public UILocalize labelConnecting;
    
    /// <summary>
    /// True from the start of a Facebook login or logout until serverInitUser finishes or the login
    /// fails; fbConnectClicked and facebookLogClicked ignore clicks while it is true.
    /// </summary>
    private bool loggingIn = false;
    /// <summary>
    /// True only while serverInitUser runs; it holds back rating prompts and the ad that buildMenu
    /// would otherwise show.
    /// </summary>
    private bool connectingToServer = false;
    /// <summary>
    /// Set when the player agrees to rate, so the next resume closes the rating popup instead of
    /// starting a sync.
    /// </summary>
    private bool ratingGame = false;
    /// <summary>
    /// Read once in Start from the save store; 1 means this is the first run, which starts a sync
    /// at once and keeps buildMenu from showing an ad.
    /// </summary>
    private int firstBoot;
    /// <summary>
    /// LeanTween id of the running credits scroll, kept so it can be cancelled; -1 until the first
    /// scroll starts.
    /// </summary>
    private int tweenCredits = -1;
    /// <summary>
    /// Consumed on the next resume so returning from the Game Center view does not start a sync. In
    /// this class it is only ever set to false.
    /// </summary>
    private bool gamecenterOpened = false;


    /// <summary>
    /// Subscribes to the Facebook and UniRate events; OnDisable removes the same four handlers so a
    /// disabled menu no longer gets callbacks.
    /// </summary>
    void OnEnable ()
	{
	    FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
		FacebookManager.loginFailedEvent += loginFailedEvent;
		UniRate.Instance.OnPromptedForRating += OnPromptedForRating;
        UniRate.Instance.ShouldUniRatePromptForRating += ShouldUniRatePromptForRating;
    }
	
	void OnDisable()
    {
        FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
		FacebookManager.loginFailedEvent -= loginFailedEvent;
		UniRate.Instance.OnPromptedForRating -= OnPromptedForRating;
        UniRate.Instance.ShouldUniRatePromptForRating -= ShouldUniRatePromptForRating;
	}
	
	
    
    /// <summary>
    /// Decides whether UniRate may show its prompt now. It returns true only when no server sync,
    /// Facebook login or rating is in progress, so the popup never lands on top of the connecting
    /// panel.
    /// </summary>
    public bool ShouldUniRatePromptForRating()
    {
        if(!connectingToServer && !loggingIn && !ratingGame)
        {
            return true;
        }
        
        return false;
    }

        
    /// <summary>
    /// Called when UniRate decides to prompt; it logs the event and shows this scene's own rating
    /// popup rather than a system dialog.
    /// </summary>
    public void OnPromptedForRating() {
        
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("Rate_Show", flurryParams);
        NGUITools.SetActive(popupRate,true);
    }
    
    /// <summary>
    /// The popup stays open here; OnApplicationPause hides it when the app comes back from the
    /// rating page, because ratingGame is set first.
    /// </summary>
    public void rateYesClicked () {
        ratingGame = true;
        
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("Rate_Yes", flurryParams);
        
        // Tells UniRate by message name that the player chose to rate.
        UniRate.Instance.SendMessage("UniRateUserWantToRate");
    }
    
    /// <summary>
    /// Asks UniRate to remind the player later and closes the popup at once.
    /// </summary>
    public void rateLaterClicked () {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("Rate_Later", flurryParams);
        
        UniRate.Instance.SendMessage("UniRateUserWantRemind");
        NGUITools.SetActive(popupRate,false);
    }
    
    /// <summary>
    /// Reports that the player declined and closes the popup at once.
    /// </summary>
    public void rateNoClicked () {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("Rate_No", flurryParams);
        
        UniRate.Instance.SendMessage("UniRateUserDeclinedPrompt");
        NGUITools.SetActive(popupRate,false);
    }

    /// <summary>
    /// Runs when a Facebook session opens: it asks the Graph API for "me" and, on success, stores
    /// the user's id with ServerHandler and starts serverInitUser, which then clears loggingIn. A
    /// null error with a null result is treated as a failure too.
    /// </summary>
    public void sessionOpenedEvent()
    {
        Facebook.instance.graphRequest( "me", Prime31.HTTPVerb.GET, delegate( string error, object obj )
	    {
	        // On either failure the connecting panel is hidden, an error popup is shown and
	        // loggingIn is cleared, so the player can try to log in again.
	        if (error != null)
	        {
	            NGUITools.SetActive(PanelConnecting,false);
                AudioController.Play("notice");
    	        // Marking the popup as an error lets the Escape key close it in Update.
    	        popupMessage.GetComponent<PopupMessage>().setErrorWww(true); 
    	        popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorWWW1","txtErrorWWW2",error,false,false);
    	        loggingIn = false;
	        }
	        else if (obj == null)
	        {
	            NGUITools.SetActive(PanelConnecting,false);
                AudioController.Play("notice");
    	        popupMessage.GetComponent<PopupMessage>().setErrorWww(true); 
    	        popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorWWW1","txtErrorWWW2","obj == null",false,false);
    	        loggingIn = false;
	        }
	        else
	        {
	            var dict = obj as System.Collections.Generic.Dictionary<string,object>;
	        
	            // The id has to be set before serverInitUser starts, because that coroutine checks
	            // whether this id is registered to the server.
	            _scriptServerHandler.setFacebookId(dict["id"].ToString());
	            StartCoroutine("serverInitUser"); 
	        } 
            
	    });
    }

    /// <summary>
    /// Handles a failed Facebook login: it logs the failure, hides the connecting panel, shows the
    /// error text from the library and clears loggingIn so the connect button works again.
    /// </summary>
    public void loginFailedEvent( Prime31.P31Error error )
    {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("FB_Connect_Failed", flurryParams);
        
        NGUITools.SetActive(PanelConnecting,false);
        AudioController.Play("notice");
        popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
        popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorWWW1","txtErrorWWW3",error.ToString(),false,false);
        loggingIn = false;
    }
    
    
    /// <summary>
    /// Runs before Start: it caches the sibling and referenced components, applies saved audio and
    /// UI settings, and points the atlas and font references at the versions for the saved prefix.
    /// </summary>
    public void Awake() {
        
        // ServerHandler and AdScript are read from this same GameObject; the level and mission
        // managers come from the Level and Missions objects set in the inspector.
        _scriptServerHandler = transform.GetComponent<ServerHandler>();
        _scriptAdScript = transform.GetComponent<AdScript>();
        _scriptLevelManager = Level.GetComponent<LevelManager>();
        _scriptMissionManager = Missions.GetComponent<MissionManager>();
        
    	string generalUIPrefix = "SD";
    	float generalVolumeFX = 1f;
    	float generalVolumeMusic = 1f;
    	
    	// Each setting falls back to a default when the key has never been saved, so a fresh
    	// install gets the "SD" prefix, full volume and recording turned on.
    	generalUIPrefix = ES2.Exists("generalUIPrefix") ? ES2.Load<string>("generalUIPrefix") : "SD";

    	// 480 is the default reference height for the UI root when no height has been saved.
    	UIRootObject.GetComponent<UIRoot>().manualHeight = ES2.Exists("generalManualHeight") ? ES2.Load<int>("generalManualHeight") : 480;
    	generalVolumeFX = ES2.Exists("generalVolumeFX") ? ES2.Load<float>("generalVolumeFX") : 1f;
    	generalVolumeMusic = ES2.Exists("generalVolumeMusic") ? ES2.Load<float>("generalVolumeMusic") : 1f;
    	generalRecord = ES2.Exists("generalRecord") ? ES2.Load<int>("generalRecord") : 1;
    	generalRenewAmulets = ES2.Exists("generalRenewAmulets") ? ES2.Load<int>("generalRenewAmulets") : 1;
        
    	sliderVolumeFX.sliderValue = generalVolumeFX;
    	sliderVolumeMusic.sliderValue = generalVolumeMusic;
    	// The FX slider value drives both the FX and UI sound categories, as OnSliderFXChange does
    	// later when the slider moves.
    	AudioController.SetCategoryVolume("Music", generalVolumeMusic);
    	AudioController.SetCategoryVolume("FX", generalVolumeFX);
    	AudioController.SetCategoryVolume("UI", generalVolumeFX);
    	NGUITools.SetActive(buttonRestoreIAP,false);
    	NGUITools.SetActive(buttonGameCenter,false);
    	
    	// En tied√§ miksi t√§m√§ t√§ytyy laittaa t√§ss√§, toistaiseksi n√§in.
    	bottomRightMenuBackground.transform.localPosition = new Vector3(bottomRightMenuBackground.transform.localPosition.x, 160, bottomRightMenuBackground.transform.localPosition.z);
    	
    	// Only the value 1 checks the box; 0 or any other saved number leaves it unchecked. The
    	// amulet checkbox below uses the same rule.
    	if(generalRecord==1){
    	    checkboxEveryplay.isChecked = true;
    	} else {
    	    checkboxEveryplay.isChecked = false;
    	}
        if(generalRenewAmulets==1){
    	    checkboxRenewAmulets.isChecked = true;
    	} else {
    	    checkboxRenewAmulets.isChecked = false;
    	}
    	uiAtlas1 = RefUIAtlas1.GetComponent<UIAtlas>();
    	fontAtlas1 = RefFontAtlas1.GetComponent<UIAtlas>();
        _scriptShopItemManager = shopItemManager.GetComponent<ShopItemManager>();
        
        
        // These positions must be taken before any shop slide animation runs, since
        // resetShopPanels restores exactly these values.
        panelShop1pos = panelShop1.transform.localPosition;
        panelShop2pos = panelShop2.transform.localPosition;
        

        // Every path is built from the prefix; with the default "SD" this loads
        // "UI/SD/UIAtlas-SD". Setting replacement on each reference makes every widget that uses
        // it draw from the loaded prefab instead.
        GameObject UGO1 = (GameObject)Resources.Load ("UI/"+generalUIPrefix+"/UIAtlas-"+generalUIPrefix, typeof(GameObject)) as GameObject;
        uiAtlas1.replacement = UGO1.GetComponent<UIAtlas>();

        GameObject UGO2 = (GameObject)Resources.Load ("UI/"+generalUIPrefix+"/FontAtlas1-"+generalUIPrefix, typeof(GameObject)) as GameObject;
        fontAtlas1.replacement = UGO2.GetComponent<UIAtlas>();

        GameObject UGO3 = (GameObject)Resources.Load ("UI/"+generalUIPrefix+"/HoboSize2-"+generalUIPrefix, typeof(GameObject)) as GameObject;
        RefHoboSize2.replacement = UGO3.GetComponent<UIFont>();

        GameObject UGO4 = (GameObject)Resources.Load ("UI/"+generalUIPrefix+"/SignikaSize1-"+generalUIPrefix, typeof(GameObject)) as GameObject;
        RefSignikaSize1.replacement = UGO4.GetComponent<UIFont>();

        GameObject UGO5 = (GameObject)Resources.Load ("UI/"+generalUIPrefix+"/SignikaSize2-"+generalUIPrefix, typeof(GameObject)) as GameObject;
        RefSignikaSize2.replacement = UGO5.GetComponent<UIFont>();

        // Sets the GUI elements pixel perfect.
        UIRoot.Broadcast("MakePixelPerfect");
        
        // Run after the replacements are wired, so assets that nothing references any more can be
        // released.
        Resources.UnloadUnusedAssets();
    }
    
    /// <summary>
    /// Runs after Awake: it logs the menu visit, fills the profile labels, shows the current
    /// language, builds the shop and starts the title music, then decides whether to sync with the
    /// server and sets up the Facebook button.
    /// </summary>
    void Start () {
        _scriptAdScript.setAdLocation("MainMenu");

        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        Plugin.sendFlurry ("Main_Menu", flurryParams);
    	initStatistics();
        txtSelectedLanguage.GetComponent<UILocalize>().key = Localization.instance.currentLanguage;
        
        _scriptShopItemManager.initShopItems();
        AudioController.PlayMusic("title");  
        
        // Both flags are cleared as soon as they are read, so each one triggers only a single
        // sync. If neither is set, okToSync decides whether a sync is due.
        firstBoot = ES2.Exists("firstBoot") ? ES2.Load<int>("firstBoot") : 0; 
        int boot = ES2.Exists("boot") ? ES2.Load<int>("boot") : 0;
        
        // The first-boot branch syncs without showing the connecting panel; the other two branches
        // show it only for a valid Facebook session whose id is registered to the server.
        if (firstBoot == 1)
        {
            ES2.Save(0,"firstBoot");
            ES2.Save(0,"boot");
            StartCoroutine("serverInitUser");
        }
        else if(boot == 1)
        {
            ES2.Save(0,"boot");
            
            if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
            {
                labelConnecting.key = "Syncing";
                labelConnecting.Localize();
                NGUITools.SetActive(PanelConnecting,true);
            }
            
            StartCoroutine("serverInitUser");
        }
        else if(_scriptServerHandler.okToSync())
        {
            if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
            {
                labelConnecting.key = "Syncing";
                labelConnecting.Localize();
                NGUITools.SetActive(PanelConnecting,true);
            }
            StartCoroutine("serverInitUser");
        }
        
        
        // Shows the connected state (disabled button, checkmark, no gem reward labels) only when
        // the session is valid and the id is on the server; serverInitUser applies the same rule
        // again after the sync.
        if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
        {
            buttonFacebookConnect.GetComponent<UIButton>().isEnabled = false;
            NGUITools.SetActive(buttonFacebookGems,false);
            NGUITools.SetActive(buttonFacebookLabel1,false);
            NGUITools.SetActive(buttonFacebookLabel2,false);
            NGUITools.SetActive(buttonFacebookCheckmark,true);
        }
        else
        {
            buttonFacebookConnect.GetComponent<UIButton>().isEnabled = true;
            NGUITools.SetActive(buttonFacebookGems,true);
            NGUITools.SetActive(buttonFacebookLabel1,true);
            NGUITools.SetActive(buttonFacebookLabel2,true);
            NGUITools.SetActive(buttonFacebookCheckmark,false);
        }
    }

	/// <summary>
	/// Handles the Android back key, checking in priority order: an error or delete popup, the
	/// no-gems popup, the shop (second page goes back to the first page, first page closes the
	/// shop), profile, settings or credits, and only with nothing open does it quit the app.
	/// </summary>
	void Update() {
	    
	    // for support for the back button on android.
	    if (Input.GetKeyDown(KeyCode.Escape)){ 
	        if (popupMessage.GetComponent<PopupMessage>().getDeletingData() || popupMessage.GetComponent<PopupMessage>().getErrorWww())
            { 
                popupMessage.GetComponent<PopupMessage>().closeClicked();
                // The multiplayer-unavailable popup is an error popup with activeView 10, so
                // closing it by Escape also has to reset the view to 0.
                if (activeView == 10) activeView = 0;
            } 
            else if (_scriptShopItemManager.getPopupNoGemsOpen())
            { 
                _scriptShopItemManager.closePopupNoGems();
            } 
	        else if (activeView == 1)
	        {
	            if(currentShopPanel == 2){
			        shopToPage1Clicked();
		        }else{
        	        closeShop();
	            }
	        } 
	        else if (activeView == 2 || activeView == 3 || activeView==4)
	        { 
      	        // closeShop closes whichever panel activeView names, not only the shop.
      	        closeShop();
	        }
	        else 
	        {
                Application.Quit();
	        }	        
	    }
	}

    /// <summary>
    /// Logs focus loss and regain, but nothing happens while a Facebook login or an in-app purchase
    /// is running, since those leave the app for a while.
    /// </summary>
    void OnApplicationPause(bool status) {
        if(!loggingIn && !_scriptShopItemManager.makingInAppPurchase){
	        if (status) {
                System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
                flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
                Plugin.sendFlurry ("App_Focus_Lost", flurryParams);

	        } else {
                System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
                flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
                Plugin.sendFlurry ("App_Focus_Received", flurryParams);
                
                // On resume only the first matching case runs: returning from Game Center, from
                // the rating page or from an ad just clears its flag. For example, coming back
                // from an ad clears adOpened and skips the sync; only a resume with none of these
                // flags may start a server sync.
                if(gamecenterOpened){
                    gamecenterOpened = false;
                } else if(ratingGame){
                    ratingGame = false;
                    NGUITools.SetActive(popupRate, false);
                } else if(_scriptAdScript.adOpened){
                    _scriptAdScript.adOpened = false;
                } else if(_scriptServerHandler.okToSync())
                {
                    if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
                    {
                        labelConnecting.key = "Syncing";
                        labelConnecting.Localize();
                        NGUITools.SetActive(PanelConnecting,true);
                    }
                    StartCoroutine("serverInitUser");
                }
            }
        }
    }
    
    /// <summary>
    /// Sends a final analytics event with the level when the app quits.
    /// </summary>
    void OnApplicationQuit() {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        Plugin.sendFlurry ("App_Quit", flurryParams);
    }    
    
     
    
    /// <summary>
    /// Steps back through GlobalVars.GAME_LANGUAGES with wrap-around. With three languages and the
    /// current one at index 0, it picks index 2; a language not in the list leaves i at 0 and also
    /// wraps to the last entry.
    /// </summary>
    private void languagePrevClicked() {
    	string langTemp = Localization.instance.currentLanguage;
    	int i = 0;
    	int j = GlobalVars.GAME_LANGUAGES.Length;
    	for (int a=0;a<j;a++)
	    {
	        if(GlobalVars.GAME_LANGUAGES[a]==langTemp)
	        {
	            i = a;
	            break;
	        }        
	    }
	    
	    if(i>0){
	        i--;
	    } else {
	        i = j-1;
	    }
    	changeToLanguage(i);
    }

    /// <summary>
    /// Sets the active language and relocalizes the label showing it; the choice is saved only when
    /// the settings panel closes.
    /// </summary>
    private void changeToLanguage(int langId) {
        Localization.instance.currentLanguage = GlobalVars.GAME_LANGUAGES[langId].ToString();
        txtSelectedLanguage.GetComponent<UILocalize>().key = Localization.instance.currentLanguage;
        txtSelectedLanguage.GetComponent<UILocalize>().Localize();
    }
    
    /// <summary>
    /// Steps forward with wrap-around. With three languages, index 2 goes to 0 and index 0 goes to
    /// 1; a language not found is treated as index 0, so it moves to index 1.
    /// </summary>
    private void languageNextClicked() {
    	string langTemp = Localization.instance.currentLanguage;
    	int i = 0;
    	int j = GlobalVars.GAME_LANGUAGES.Length;
    	for (int a=0;a<j;a++)
	    {
	        if(GlobalVars.GAME_LANGUAGES[a]==langTemp)
	        {
	            i = a;
	            break;
	        }        
	    }
	    
	    if(i<j-1){
	        i++;
	    } else {
	        i = 0;
	    }
    	changeToLanguage(i);
    }
    
    /// <summary>
    /// Only asks for confirmation: the popup's yes button is set to call deleteAllData by name, and
    /// the deleting-data flag lets the Escape key dismiss it.
    /// </summary>
    public void deleteDataClicked ()
    {
		popupMessage.GetComponent<PopupMessage>().setDeletingData(true);
		popupMessage.GetComponent<PopupMessage>().setYesButtonAction("deleteAllData"); 
		popupMessage.GetComponent<PopupMessage>().showMessage("titlePopupAreYousure","txtMessageDeleteData",string.Empty,true,false);
    }
    
    /// <summary>
    /// Invoked by name through the popup's yes action set in deleteDataClicked, which is why it may
    /// look unused. It reloads the intro scene so nothing in memory outlives the wiped save.
    /// </summary>
    private void deleteAllData()
    {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        Plugin.sendFlurry ("Delete_Data", flurryParams);
		// Clears both PlayerPrefs and the default ES2 save folder before reloading, so neither
		// store keeps old progress.
		PlayerPrefs.DeleteAll();
		ES2.DeleteDefaultFolder();
		Application.LoadLevel("intro");
    }



	/// <summary>
	/// Public callback for the end of the scene's fade-in: it hides the black overlay and starts
	/// the menu entry animation.
	/// </summary>
	public void transitionFadeInComplete () {
		blackTransition.SetActive(false);
		StartCoroutine("buildMenu");
	}

    /// <summary>
    /// Slides in the gem counter and the bottom menu, shows the points panel, and after the bottom
    /// menu clip has played may show an ad.
    /// </summary>
    private IEnumerator buildMenu () {
        ActiveAnimation.Play(PanelGemsTopRight.animation, "animTopRightGems", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        _scriptLevelManager.showPointsPanel();
        ActiveAnimation.Play(windowBottomMenu.animation, "animBottomMenuRightToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        yield return new WaitForSeconds(windowBottomMenu.animation.clip.length);
        // No ad on the first boot or during a server sync; the extra half second lets the menu
        // settle before the ad appears.
        if(firstBoot == 0 && !connectingToServer && _scriptAdScript.okToShowAd(true)){ 
            yield return new WaitForSeconds(0.5f);
            _scriptAdScript.showAd();
        }
    }

	/// <summary>
	/// Fills the three profile labels from saved values, one value per line. Missing keys fall back
	/// to "1" for level and multiplier, "0" for the four multiplier counts and "-" for the other
	/// statistics.
	/// </summary>
	private void initStatistics(){
	    
	    // Asks LevelManager to update the level statistics before the saved values are read below.
	    _scriptLevelManager.updateLevelStatistics();
	    
	    string temp = string.Empty;
	    
	    temp += ES2.Exists("generalLevel") ? ES2.Load<int>("generalLevel")+"\n" : "1\n";
	    temp += ES2.Exists("stats1PM2HighScore") ? ES2.Load<float>("stats1PM2HighScore")+"\n" : "-\n";
	    // The last value of each block has no trailing newline, so the label ends on that line.
	    temp += ES2.Exists("generalMultiplier") ? ES2.Load<int>("generalMultiplier")+"" : "1";
	    txtProfileStats1.GetComponent<UILabel>().text = temp;
	    	
	    temp = string.Empty;
	    
	    temp += ES2.Exists("multiplier0") ? ES2.Load<int>("multiplier0")+"\n" : "0\n";
	    temp += ES2.Exists("multiplier1") ? ES2.Load<int>("multiplier1")+"\n" : "0\n";
	    temp += ES2.Exists("multiplier2") ? ES2.Load<int>("multiplier2")+"\n" : "0\n";
	    temp += ES2.Exists("multiplier3") ? ES2.Load<int>("multiplier3")+"" : "0";
	    txtProfileStats2.GetComponent<UILabel>().text = temp;
	    
	    temp = string.Empty;
	    
	    temp += ES2.Exists("stats1PM2GamesCount") ? ES2.Load<int>("stats1PM2GamesCount")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PM2TimePlayed") ? ES2.Load<int>("stats1PM2TimePlayed")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PMatchCount") ? ES2.Load<int>("stats1PMatchCount")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PBonusLCount") ? ES2.Load<int>("stats1PBonusLCount")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PBonusTCount") ? ES2.Load<int>("stats1PBonusTCount")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PBonusXCount") ? ES2.Load<int>("stats1PBonusXCount")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PSpecialSameColored") ? ES2.Load<int>("stats1PSpecialSameColored")+"\n" : "-\n";
	    temp += ES2.Exists("stats1PSpecialQuestion") ? ES2.Load<int>("stats1PSpecialQuestion")+"" : "-";
	    // Two extra newlines are appended only to this third label.
	    txtProfileStats3.GetComponent<UILabel>().text = temp+"\n\n";

	}

	/// <summary>
	/// With the shop closed (page 0) the plus button opens the shop; with it open it moves to the
	/// gems page.
	/// </summary>
	public void addGemsClicked () {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("Shop_Plus", flurryParams);
        
        if(currentShopPanel == 0){
            openShop();
        }else{
            openGemsShop();
        }
	}
	
	/// <summary>
	/// Opens the shop only when no panel is open and no close is running; it closes the bottom menu
	/// if it is out and repositions the shop grids before the panel slides in.
	/// </summary>
	public void openShop () {
	    if(activeView==0 && !animatingMenus){
	    	NGUITools.SetActive(PanelShop, true);
	        activeView = 1;
	        if(menuBottomOpen){ StartCoroutine("animCloseBottomMenu"); }
	        _scriptShopItemManager.repositionGrids();
		    StartCoroutine("animOpenMenu");
		}
	}
    
    /// <summary>
    /// Sets animatingMenus before starting the coroutine so repeated taps or Escape presses cannot
    /// start a second close; animCloseMenu clears it at the end.
    /// </summary>
    public void closeShop () {
        if(!animatingMenus)
        {
            animatingMenus = true;
    	    StartCoroutine ("animCloseMenu");
        }
    }
    
    /// <summary>
    /// Fades the black overlay from transparent to 80 percent, plays the slide-in for the panel
    /// named by activeView, then marks the shop as on page 1. This runs for all four panels, but
    /// currentShopPanel is reset to 0 on close.
    /// </summary>
    private IEnumerator animOpenMenu (){
        blackWindows.SetActive(true);
        blackWindows.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackWindows.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_80;
        blackWindows.GetComponent<TweenColor>().enabled = true;
        blackWindows.GetComponent<TweenColor>().Reset();
        // Clearing the finish callback stops blackWindowsDone from hiding the overlay as this
        // fade-in ends; only the close fade sets it.
        blackWindows.GetComponent<TweenColor>().callWhenFinished = string.Empty;
        blackWindows.GetComponent<TweenColor>().Play(true);
        AudioController.Play("swoosh");      
        switch (activeView){
            case 1:
                System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
                flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
                flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
                Plugin.sendFlurry ("Shop_Close", flurryParams);
                
    	        ActiveAnimation.Play(PanelShop.animation, "animShopTopToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
                // Waiting for the clip length keeps later steps from running while the panel is
                // still moving.
                yield return new WaitForSeconds(PanelShop.animation.clip.length);
                // The shop's widgets are turned static while it slides out in animCloseMenu, and
                // here they are turned back to non-static once the slide-in has finished.
                PanelShop.GetComponent<UIPanel>().widgetsAreStatic = false;
	            break;
            case 2:
    	        ActiveAnimation.Play(PanelStatistics.animation, "animBottomToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
                yield return new WaitForSeconds(PanelStatistics.animation.clip.length);
	            break;
            case 3:
    	        ActiveAnimation.Play(PanelSettings.animation, "animBottomToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
                yield return new WaitForSeconds(PanelSettings.animation.clip.length);  
	            break;
            case 4:
    	        ActiveAnimation.Play(PanelCredits.animation, "animBottomToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
                yield return new WaitForSeconds(PanelCredits.animation.clip.length); 
                // The credits start 400 units below centre and scroll to 1000 above over 30
                // seconds at a steady speed; creditsAnimated restarts the scroll when it ends, so
                // it loops until the panel closes.
                credits.transform.localPosition = new Vector3(0f,-400f,0f);
                tweenCredits=LeanTween.moveLocal(credits, new Vector3(0f,1000f,0f), 30f, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.linear, "onComplete", "creditsAnimated", "onCompleteTarget", gameObject});
	            break;
        }

        yield return new WaitForSeconds(0.1f);
        NGUITools.SetActive(animPanel, false); // Bugin takia t√§ytyy sulkea ja avata panel tƒ±n siirto.
        shopPanel1Open();
    }

    /// <summary>
    /// Called when a credits scroll finishes: it cancels the old tween, puts the credits back at
    /// the start and begins a new 30 second scroll, keeping the new id for animCloseMenu to cancel.
    /// </summary>
    public void creditsAnimated(){
        LeanTween.cancel(credits, tweenCredits);
        credits.transform.localPosition = new Vector3(0f,-400f,0f);
        tweenCredits=LeanTween.moveLocal(credits, new Vector3(0f,1000f,0f), 30f, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.linear, "onComplete", "creditsAnimated", "onCompleteTarget", gameObject});
    }


    /// <summary>
    /// Finish callback of the close fade: it clears itself so the next open fade ends without it,
    /// then hides the overlay.
    /// </summary>
    public void blackWindowsDone(){
        blackWindows.GetComponent<TweenColor>().callWhenFinished = string.Empty;
        blackWindows.SetActive(false);
    }

	/// <summary>
	/// Plays the closing animation for the panel named by activeView, fades the black overlay out,
	/// then resets currentShopPanel, activeView and animatingMenus so the menu accepts new clicks.
	/// </summary>
	private IEnumerator animCloseMenu (){
	    if(activeView==1){
            // The shop's widgets are marked static for the slide-out, made non-static while the
            // pages are reset, then static again before the panel is hidden.
            PanelShop.GetComponent<UIPanel>().widgetsAreStatic = true;
            ActiveAnimation.Play(PanelShop.animation, "animShopTopToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
            yield return new WaitForSeconds(PanelShop.animation.clip.length);
            PanelShop.GetComponent<UIPanel>().widgetsAreStatic = false;
            resetShopPanels();
            PanelShop.GetComponent<UIPanel>().widgetsAreStatic = true;
	        NGUITools.SetActive(PanelShop, false); 
        }else if(activeView==2){
    	    ActiveAnimation.Play(PanelStatistics.animation, "animBottomToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
            yield return new WaitForSeconds(PanelStatistics.animation.clip.length);
            // The profile list is scrolled back to the top before the panel is hidden.
            WindowProfileDraggableList.GetComponent<UIDraggablePanel>().ResetPosition();
	        NGUITools.SetActive(PanelStatistics, false); 
	    }else if(activeView==3){
            // Settings are saved only here, when the panel closes: language, both volumes, and the
            // two checkboxes stored as 1 or 0.
            ES2.Save(Localization.instance.currentLanguage, "lang");
            ES2.Save(sliderVolumeFX.sliderValue, "generalVolumeFX");
            ES2.Save(sliderVolumeMusic.sliderValue, "generalVolumeMusic");
            
            if(checkboxEveryplay.isChecked){
                ES2.Save(1, "generalRecord");
            } else {
                ES2.Save(0, "generalRecord");
            }

            if(checkboxRenewAmulets.isChecked){
                ES2.Save(1, "generalRenewAmulets");
            } else {
                ES2.Save(0, "generalRenewAmulets");
            }
            
            
    	    // Only the settings panel uses DisableAfterReverse; the others are hidden by an
    	    // explicit SetActive after the wait.
    	    ActiveAnimation.Play(PanelSettings.animation, "animBottomToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
            yield return new WaitForSeconds(PanelSettings.animation.clip.length);
	    }else if(activeView==4){
            // The credits scroll is cancelled first so its onComplete does not restart the loop
            // after the panel is gone.
            LeanTween.cancel(credits, tweenCredits);
    	    ActiveAnimation.Play(PanelCredits.animation, "animBottomToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
            yield return new WaitForSeconds(PanelCredits.animation.clip.length);
            credits.transform.localPosition = new Vector3(0f,-400f,0f);
	        NGUITools.SetActive(PanelCredits, false);
	    }
        AudioController.Play("swoosh");
        blackWindows.SetActive(true);
        blackWindows.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_80;
        blackWindows.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackWindows.GetComponent<TweenColor>().enabled = true;
        // This fade's finish callback hides the overlay, unlike the open fade which clears the
        // callback.
        blackWindows.GetComponent<TweenColor>().callWhenFinished = "blackWindowsDone";
        blackWindows.GetComponent<TweenColor>().Reset();
        blackWindows.GetComponent<TweenColor>().Play(true);
	    
	    currentShopPanel = 0;
	    activeView = 0;
	    animatingMenus = false;
	}
	
	/// <summary>
	/// Returns both shop pages to the positions saved in Awake, scrolls their item lists back to
	/// the start and makes both active, so the next open starts on page 1.
	/// </summary>
	private void resetShopPanels(){
	    panelShop1.transform.localPosition = panelShop1pos;
	    panelShop2.transform.localPosition = panelShop2pos;
		panelShop1.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
		panelShop2.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
	    NGUITools.SetActive(panelShop1,true);
	    NGUITools.SetActive(panelShop2,true);
	}
	
	public void shopPanel1Open() {
	    currentShopPanel = 1;
	}
	public void shopPanel2Open() {
	    currentShopPanel = 2;
	}   
	
	/// <summary>
	/// Starts a Facebook login with the email permission when none is in progress and either no id
	/// is stored or the session is invalid. Because &amp;&amp; binds tighter than ||, a stored id
	/// with a valid session skips the login.
	/// </summary>
	public void fbConnectClicked() {

	    
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("FB_Connect", flurryParams);
	    
	    // Not logging in, and either no stored id or an invalid session with an id stored.
	    if(!loggingIn && (!_scriptServerHandler.hasFacebookId() || !_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.hasFacebookId()))
	    {
	        loggingIn = true;
	        labelConnecting.key = "Syncing";
            labelConnecting.Localize();
            NGUITools.SetActive(PanelConnecting,true);
	        var perms = new string[] { "email" };
            FacebookCombo.loginWithReadPermissions( perms );
	        
	    }
	}
	
	/// <summary>
	/// One button that logs out when the session is valid with an id stored, and logs in otherwise;
	/// both paths set loggingIn so a second tap is ignored.
	/// </summary>
	public void facebookLogClicked() {
	    if(!loggingIn)
	    {
            loggingIn = true;
	        
	        if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.hasFacebookId())
	        {
                System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
                flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
                flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
                Plugin.sendFlurry ("FB_Logout", flurryParams);
	            
	            FacebookCombo.logout();
	            
	            // The button is reset to its logged-out look and a new sync is started only if the
	            // logout really ended the session.
	            if(!_scriptServerHandler.isFacebookSessionValid())
	            {
    	            // update synchronizing image.
    	            labelConnecting.key = "Syncing";
                    labelConnecting.Localize();
                    NGUITools.SetActive(PanelConnecting,true);  

                    buttonFacebookConnect.GetComponent<UIButton>().isEnabled = true;
                    NGUITools.SetActive(buttonFacebookGems,true);
                    NGUITools.SetActive(buttonFacebookLabel1,true);
                    NGUITools.SetActive(buttonFacebookLabel2,true);
                    NGUITools.SetActive(buttonFacebookCheckmark,false);
                    labelFacebookLogIn.key = "Log in";
                    labelFacebookLogIn.Localize();
                    // serverInitUser clears loggingIn when it finishes.
                    StartCoroutine("serverInitUser"); 
	            }
	        }
	        else
	        {
                System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
                flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
                flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
                Plugin.sendFlurry ("FB_Login", flurryParams);
	            // update synchronizing image.
	            labelConnecting.key = "Syncing";
                labelConnecting.Localize();
                NGUITools.SetActive(PanelConnecting,true);
                
                var perms = new string[] { "email" };
                // The result arrives through sessionOpenedEvent or loginFailedEvent, which were
                // subscribed in OnEnable.
                FacebookCombo.loginWithReadPermissions( perms );
	        }
	    }
	}
    
    /// <summary>
    /// Runs ServerHandler's initUser coroutine and waits for it. If the server had newer data, it
    /// reloads levels, shop, gems, missions and the profile text from it, then hides the connecting
    /// panel, handles a first Facebook registration and updates the Facebook button.
    /// </summary>
    private IEnumerator serverInitUser(){
        
        connectingToServer = true;

        // Whether the id was registered is read before the sync so it can be compared with the
        // state after it.
        bool fbreg = _scriptServerHandler.facebookIdRegisteredToServer();
        yield return _scriptServerHandler.StartCoroutine("initUser");
        if(_scriptServerHandler.serverHadNewerData()){
            _scriptLevelManager.initValues();
            _scriptLevelManager.initProgressBar();
            _scriptShopItemManager.initValues();
            _scriptShopItemManager.initGemText();
            _scriptShopItemManager.setShopItemStatuses();
            _scriptMissionManager.initValues();
            _scriptMissionManager.loadActiveMissions(false);
            initStatistics();
        }

        bool fbregnow = _scriptServerHandler.facebookIdRegisteredToServer();
        
        if(PanelConnecting.activeSelf)
        {
            NGUITools.SetActive(PanelConnecting,false);
        }
        

        
        int frc = ES2.Exists("frc") ? ES2.Load<int>("frc") : 0;

        // The reward is given once: only when the id became registered during this sync and the
        // saved frc flag is still 0. It adds 5000 gems, shows a success popup and saves frc as 1
        // so a later registration gives nothing.
        if (frc == 0 && !fbreg && fbregnow)
        {
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("FB_Server_Connected", flurryParams);
            AudioController.Play("notice");
	        popupMessage.GetComponent<PopupMessage>().setErrorWww(true); 
	        popupMessage.GetComponent<PopupMessage>().showMessage("titleSuccessWWW1","txtSuccessWWW1",string.Empty,false,false);
	        _scriptShopItemManager.addGems(5000, true);
	        
	        ES2.Save(1,"frc");
        }

        // Only the connected state is set here; the logged-out button look is restored by
        // facebookLogClicked.
        if (_scriptServerHandler.isFacebookSessionValid() && _scriptServerHandler.facebookIdRegisteredToServer())
        {
            buttonFacebookConnect.GetComponent<UIButton>().isEnabled = false;
            NGUITools.SetActive(buttonFacebookGems,false);
            NGUITools.SetActive(buttonFacebookLabel1,false);
            NGUITools.SetActive(buttonFacebookLabel2,false);
            NGUITools.SetActive(buttonFacebookCheckmark,true);
            labelFacebookLogIn.key = "Log out";
            labelFacebookLogIn.Localize();
        }
        // Both flags are cleared only at the end, so rating prompts, ads and login clicks stay
        // blocked for the whole sync.
        loggingIn = false;
        connectingToServer = false;
    }
    
    /// <summary>
    /// Fades the black overlay to full; the tween's finish callback load1Player then loads the
    /// single-player scene.
    /// </summary>
    public void playClicked() {
        System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
        flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
        flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
        Plugin.sendFlurry ("Play", flurryParams);
        blackTransition.SetActive(true);
        blackTransition.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackTransition.GetComponent<TweenColor>().to = GlobalVars.COLOR_FULL;
        blackTransition.GetComponent<TweenColor>().callWhenFinished = "load1Player";
        blackTransition.GetComponent<TweenColor>().enabled = true;
        blackTransition.GetComponent<TweenColor>().Reset();
        blackTransition.GetComponent<TweenColor>().Play(true);
    }
    
    /// <summary>
    /// At 480 pixels wide or more it fades out and loads the multiplayer scene through
    /// loadMultiPlayer; narrower screens get a popup instead.
    /// </summary>
    public void multiplayerClicked() {
        if(Screen.width>=480){      // The middle of iphone/android screens are kinda bigger.
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("Multiplayer", flurryParams);
            blackTransition.SetActive(true);
            blackTransition.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
            blackTransition.GetComponent<TweenColor>().to = GlobalVars.COLOR_FULL;
            blackTransition.GetComponent<TweenColor>().callWhenFinished = "loadMultiPlayer";
            blackTransition.GetComponent<TweenColor>().enabled = true;
            blackTransition.GetComponent<TweenColor>().Reset();
            blackTransition.GetComponent<TweenColor>().Play(true);
        } else {
            // View 10 makes Update's Escape branch reset the view when the popup is closed; the
            // yes button does the same through noMultiplayerAvailableClosed.
            activeView = 10;
        	popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
        	popupMessage.GetComponent<PopupMessage>().setYesButtonAction("noMultiplayerAvailableClosed"); 
     		popupMessage.GetComponent<PopupMessage>().showMessage("titleMultiplayerNotAvailable","txtMultiplayerNotAvailable",string.Empty,true,false);
        }
    }
    
    /// <summary>
    /// Closes the multiplayer popup and returns the menu to its no-panel state so the other buttons
    /// work again.
    /// </summary>
    public void noMultiplayerAvailableClosed() {
		popupMessage.GetComponent<PopupMessage>().closeClicked();
        activeView = 0;
    }
    
    
    
    /// <summary>
    /// Runs as the finish callback of the play fade; a garbage collection runs before the
    /// single-player scene loads.
    /// </summary>
    public void load1Player() {
        System.GC.Collect();
        Application.LoadLevel("1playerNew");
    }

    /// <summary>
    /// Finish callback of the multiplayer fade; it also collects garbage before loading the scene.
    /// </summary>
    public void loadMultiPlayer() {
        System.GC.Collect();
        Application.LoadLevel("MultiplayerNew");
    }
    
    
    public void gamecenterClicked() {
    }
    
    
    /// <summary>
    /// Opens the profile panel with the same guard as openShop: no panel open and no close
    /// animation running.
    /// </summary>
    public void profileClicked() {
        if(activeView==0 && !animatingMenus){
        
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("Profile", flurryParams);
	        NGUITools.SetActive(PanelStatistics, true);
	        activeView = 2;
	        if(menuBottomOpen){ StartCoroutine("animCloseBottomMenu"); }
		    StartCoroutine("animOpenMenu");
		}
	}
	/// <summary>
	/// Opens the settings panel; its values are saved when animCloseMenu closes it.
	/// </summary>
	public void settingsClicked() {
        if(activeView==0 && !animatingMenus){
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("Settings", flurryParams);
	        NGUITools.SetActive(PanelSettings, true);
	        activeView = 3;
	        if(menuBottomOpen){ StartCoroutine("animCloseBottomMenu"); }
		    StartCoroutine("animOpenMenu");
	    }
	}
	/// <summary>
	/// Opens the credits panel; animOpenMenu starts the looping scroll once the panel is in place.
	/// </summary>
	public void creditsClicked() {
	    if(activeView==0 && !animatingMenus){
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("Credits", flurryParams);
	        NGUITools.SetActive(PanelCredits, true);
	        activeView = 4;
	        if(menuBottomOpen){ StartCoroutine("animCloseBottomMenu"); }
		    StartCoroutine("animOpenMenu");
		}
	}

	/// <summary>
	/// Toggles the bottom menu only when no panel is open and no close is running.
	/// </summary>
	public void bottomMenuClicked () {
	    if(activeView==0 && !animatingMenus){
	        if(menuBottomOpen){
	            StartCoroutine("animCloseBottomMenu");   	        
	        } else {
	            StartCoroutine("animOpenBottomMenu");
	        }
	    }
	}
	
	/// <summary>
	/// The same clip plays in reverse to close and forward to open; the arrow sprite changes at
	/// once but menuBottomOpen changes only after the clip ends.
	/// </summary>
	private IEnumerator animCloseBottomMenu () {
	    butBottomMenuArrow.GetComponent<UISprite>().spriteName = "arrow-left";
        AudioController.Play("swoosh");
        ActiveAnimation.Play(windowBottomMenu.animation, "animBottomMenuCenterToLeft", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
        yield return new WaitForSeconds(windowBottomMenu.animation.clip.length);
	    menuBottomOpen = false;
	}

	/// <summary>
	/// Plays the bottom menu clip forward, so the arrow points right while the menu is out.
	/// </summary>
	private IEnumerator animOpenBottomMenu () {
	    butBottomMenuArrow.GetComponent<UISprite>().spriteName = "arrow-right";
        AudioController.Play("swoosh");
        ActiveAnimation.Play(windowBottomMenu.animation, "animBottomMenuCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
        yield return new WaitForSeconds(windowBottomMenu.animation.clip.length);
	    menuBottomOpen = true;
	}
	
	/// <summary>
	/// Staggers the four level-up effects after a delay: FX1 at 0.75 s, FX3 at 0.8 s, FX4 at 0.9 s
	/// and FX2 at 1.05 s, each activated just before it plays.
	/// </summary>
	private IEnumerator animLevelUpFX () {
	    yield return new WaitForSeconds(0.75f);
		NGUITools.SetActive(popupLevelUpFX1.gameObject, true);
		popupLevelUpFX1.Play();
	    yield return new WaitForSeconds(0.05f);
		NGUITools.SetActive(popupLevelUpFX3.gameObject, true);
		popupLevelUpFX3.Play();
	    yield return new WaitForSeconds(0.1f);
		NGUITools.SetActive(popupLevelUpFX4.gameObject, true);
		popupLevelUpFX4.Play();
	    yield return new WaitForSeconds(0.15f);
		NGUITools.SetActive(popupLevelUpFX2.gameObject, true);
		popupLevelUpFX2.Play();
	}
	
	/// <summary>
	/// Reverses the popup animation, which hides the popup at the end, and fades the popup overlay
	/// from 80 percent to transparent over half a second; popupBlackClosed then hides the overlay.
	/// </summary>
	public void levelupCloseClicked() {
	    ActiveAnimation.Play(popupLevelUp.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
	    blackPopups.SetActive(true);
        blackPopups.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_80;
        blackPopups.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
        blackPopups.GetComponent<TweenColor>().duration = 0.5f;
        blackPopups.GetComponent<TweenColor>().callWhenFinished = "popupBlackClosed";
        blackPopups.GetComponent<TweenColor>().enabled = true;
        blackPopups.GetComponent<TweenColor>().Reset();
        blackPopups.GetComponent<TweenColor>().Play(true);
	}

	public void shareFacebookLevelUpClicked() {
	}
	public void shareTwitterLevelUpClicked() {
	}


	/// <summary>
	/// Public fade-out callback that hands control to ShopItemManager.
	/// </summary>
	public void fadeOutShopBlack2Complete() {
	    _scriptShopItemManager.fadeOutComplete();
	}
	/// <summary>
	/// Like fadeOutShopBlack2Complete, but it moves the shop to the gems page first.
	/// </summary>
	public void fadeOutShopBlack3Complete() {
	    openGemsShop();
	    _scriptShopItemManager.fadeOutComplete();
	}
    public void popupBlackClosed() {
        NGUITools.SetActive(blackPopups, false);
    }

	/// <summary>
	/// The current page is passed before it is overwritten, so the coroutine knows whether a slide
	/// back from page 2 is needed; the page is marked as 1 at once, before the slide finishes.
	/// </summary>
	public void openGemsShop() {
		StartCoroutine(animateSwitchToGemPage(currentShopPanel));
	    currentShopPanel = 1;
	}
	/// <summary>
	/// Starts the slide back to the first page unless an animation is already running.
	/// </summary>
	public void shopToPage1Clicked() {
	    if(!animatingMenus){
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("Shop_Page2", flurryParams);
	        animatingMenus = true;
			StartCoroutine("animateShopToPage1");
		}
	}
	/// <summary>
	/// Starts the slide to the second page unless an animation is already running.
	/// </summary>
	public void shopToPage2Clicked() {
	    if(!animatingMenus){
            System.Collections.Generic.Dictionary<string,string> flurryParams = new System.Collections.Generic.Dictionary<string,string>();
            flurryParams.Add ("Level", _scriptLevelManager.generalLevel.ToString ());
            flurryParams.Add ("Gems", _scriptShopItemManager.generalGems.ToString ());
            Plugin.sendFlurry ("Shop_Page1", flurryParams);
	        animatingMenus = true;
			StartCoroutine("animateShopToPage2");
		}
	}

	/// <summary>
	/// Reverses both page clips so page 1 slides back in, waits for page 1's clip, then scrolls
	/// page 2 to its start and hides it.
	/// </summary>
	private IEnumerator animateShopToPage1(){
	    animatingMenus = true;
	    ActiveAnimation.Play(panelShop2.animation, "MoveRightToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
	    ActiveAnimation.Play(panelShop1.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        yield return new WaitForSeconds(panelShop1.animation.clip.length);
		panelShop2.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
	    NGUITools.SetActive(panelShop2,false);
	    shopPanel1Open();
		animatingMenus = false;
	}

	/// <summary>
	/// Plays both page clips forward so page 2 slides in and page 1 leaves, then scrolls page 1 to
	/// its start and hides it; the wait uses page 1's clip length.
	/// </summary>
	private IEnumerator animateShopToPage2(){
	    animatingMenus = true;
	    ActiveAnimation.Play(panelShop2.animation, "MoveRightToCenter", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	    ActiveAnimation.Play(panelShop1.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
        yield return new WaitForSeconds(panelShop1.animation.clip.length);
		panelShop1.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
	    NGUITools.SetActive(panelShop1,false);
	    shopPanel2Open();
		animatingMenus = false;
	}

	/// <summary>
	/// Slides back to page 1 only when called with page 2; for page 0 or 1 nothing moves.
	/// </summary>
	private IEnumerator animateSwitchToGemPage(int page){
	    if(page>1){
	        ActiveAnimation.Play(panelShop2.animation, "MoveRightToCenter", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DoNotDisable);
	        ActiveAnimation.Play(panelShop1.animation, "MoveCenterToLeft", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
            yield return new WaitForSeconds(panelShop1.animation.clip.length);
    		panelShop2.transform.Find("Group/Panel-Drag-Area").GetComponent<UIDraggablePanel>().ResetPosition();
	        NGUITools.SetActive(panelShop2, false); 
		}
	}

	/// <summary>
	/// Applied live as the slider moves; the value is saved only when the settings panel closes.
	/// </summary>
	public void OnSliderFXChange(float val) { 
        AudioController.SetCategoryVolume("FX", val);
        AudioController.SetCategoryVolume("UI", val);
	}
	/// <summary>
	/// Music volume is applied live and saved with the other settings on close.
	/// </summary>
	public void OnSliderMusicChange(float val) { 
        AudioController.SetCategoryVolume("Music", val); 
	}
}
