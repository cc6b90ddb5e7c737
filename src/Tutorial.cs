/*
 * Runs a scripted tutorial as a chain of numbered messages. Each message sets the label from the
 * localization key "tutorial" plus its number, and switches that step's overlays, colliders, tile
 * highlights, pointing-hand animation and shop buttons. Two counters carry progress.
 * tutorialScreenTapped reads lastShownMessage to decide what a tap does next, and NextTutorialStep
 * increments tutorialActive to pick its timed board transition. initTutorialPhase starts phases 1
 * to 5 and calls out to the game area and animations components on the same GameObject to reset
 * tiles, free play and buttons. Completion flags and counters are saved and loaded with ES2, so
 * phase 1 is skipped on later launches once its flag is stored.
 */
using UnityEngine;
using System.Collections;

public class Tutorial : MonoBehaviour {
	/// <summary>
	/// Step counter advanced by NextTutorialStep. It starts at 1, so the first call makes it 2.
	/// Message 60 moves it to 20, phase 4 to 90, phase 5 to 100 and completeTutorial3 to 0, and
	/// each jump changes which NextTutorialStep branch, if any, later calls reach.
	/// </summary>
	public int tutorialActive = 1;
	/// <summary>
	/// Window placements. showTutorialWindow maps position 1 to positionCenter, 2 to positionTop
	/// and 3 to positionBottom. positionBelowCenter and positionAboveBottom are only assigned
	/// directly, by messages 73 and 92.
	/// </summary>
	public Vector3 positionTop;
	public Vector3 positionCenter;
	public Vector3 positionBelowCenter;
	public Vector3 positionBottom;
	public Vector3 positionAboveBottom;
	/// <summary>
	/// Completion flags holding 0 or 1. Awake loads them from the ES2 keys tut1 to tut4, and each
	/// is set to 1 when its tutorial ends. In this class only tutorial1Complete is read, by Start.
	/// </summary>
	public int tutorial1Complete;
	public int tutorial2Complete;
	public int tutorial3Complete;
	public int tutorial4Complete;
	/// <summary>
	/// Number of the message last shown by showTutorialMessage or showTutorialWindow.
	/// tutorialScreenTapped branches on it, so a tap on a message with no branch there only hides
	/// the OK button and sets the game area idle.
	/// </summary>
	private int lastShownMessage;
	/// <summary>
	/// Tiles currently playing the TileHighlight clip. StopHandAnimation stops and clears
	/// highlightableTile, and the tap after message 2 stops and clears tiles 2 to 5.
	/// </summary>
	private GameObject highlightableTile;
	private GameObject highlightableTile2;
	private GameObject highlightableTile3;
	private GameObject highlightableTile4;
	private GameObject highlightableTile5;
	/// <summary>
	/// Selects the branch AnimateTutorialHand runs. The coroutine reads it once at its start, so it
	/// must be set before each StartCoroutine call. The value 0 set by StopHandAnimation matches no
	/// branch, and neither does 9.
	/// </summary>
	private int activeHandAnimation;
	public GameObject tutorialColliders;
	/// <summary>
	/// fullAreaCollider is switched on in most steps that show the OK button and off in steps that
	/// start a hand hint for a move. The numbered groups each stay on for one board step of
	/// tutorial 1.
	/// </summary>
	public GameObject fullAreaCollider;
	public GameObject tutorialColliderGroup1;
	public GameObject tutorialColliderGroup2;
	public GameObject tutorialColliderGroup3;
	public GameObject tutorialColliderGroup5;
	public GameObject tutorialColliderGroup6;
	public GameObject tutorialColliderGroup7;
	public GameObject PanelTutorial;
	/// <summary>
	/// Black overlay groups, mostly one per board step. NextTutorialStep turns the next group on
	/// before turning the previous one off.
	/// </summary>
	public GameObject tutorialBlacksGroup1;
	public GameObject tutorialBlacksGroup2;
	public GameObject tutorialBlacksGroup3;
	public GameObject tutorialBlacksGroup_3;
	public GameObject tutorialBlacksGroup_3_BottomBlack;
	public GameObject tutorialBlacksGroup4;
	public GameObject tutorialBlacksGroup5;
	public GameObject tutorialBlacksGroup6;
	public GameObject tutorialBlacksGroup7;
	public GameObject tutorialMessageWindow;
	public GameObject tutorialMessageWindowBlack;
	public GameObject tutorialMagician;
	public GameObject tutorialLabel;
	/// <summary>
	/// Cached in Awake. Its key is rewritten and Localize() is called every time the window text
	/// changes.
	/// </summary>
	private UILocalize tutorialLabelLocalize;
	public GameObject tutorialBackground;
	public GameObject tutorialButtonOk;
	public GameObject tutorialLabelMatch3more;
	/// <summary>
	/// Drives the counter label shown during free play. Message 19 and increaseMatches rewrite its
	/// key.
	/// </summary>
	private UILocalize tutorialLabelMatch3moreLocalize;
	public GameObject groupTutorialHand;
	public GameObject tutorialHand;
	
	// total 51 marbles used
	private int[] newMarbles = new int[] {
		1,2,3,1,7,
		6,4,5,1,7,
		5,2,5,1,6,
		3,5,6,1,7,
		6,5,7,1,4,
		
		3,7,2,3,5,
		4,5,2,7,6,
		5,1,3,2,6,
		4,2,3,1,7,
		3,20,6,5,1,
		
		3
	};
	/// <summary>
	/// Index of the last marble handed out. It starts at -1, so the first getNextMarble call
	/// returns newMarbles[0]. Phase 2 sets it to 40, so the next call returns newMarbles[41].
	/// </summary>
	private int nextNewMarble = -1;
	/// <summary>
	/// Matches made during free play. increaseMatches counts it up and hides the counter label on
	/// reaching 3.
	/// </summary>
	public int tutorialMadeMatches;
	public GameObject PanelBlackWindows;
	/// <summary>
	/// Games played, reloaded in Awake and saved under pgb4 by increaseGamesBeforeTutorial4.
	/// </summary>
	public int playedGamesBeforeTutorial4;
	public int targetGamesBeforeTutorial4 = 3;
	
	// Store scripts
	private GameAreaSinglePlayer _scriptGameAreaSinglePlayer;
	private AnimationsSinglePlayer _scriptAnimationsSinglePlayer;
	
	// Called when the object initializes
	void Awake() {
		// Instatiate scripts
		_scriptGameAreaSinglePlayer = gameObject.GetComponent<GameAreaSinglePlayer>();
		_scriptAnimationsSinglePlayer = gameObject.GetComponent<AnimationsSinglePlayer>();
		
		tutorialLabelLocalize = tutorialLabel.GetComponent<UILocalize>();
		tutorialLabelMatch3moreLocalize = tutorialLabelMatch3more.GetComponent<UILocalize>();
		
		// Each value falls back to 0 when its ES2 key is absent, as on a first launch. Awake runs
		// before Start, so Start sees the loaded tut1 flag.
		tutorial1Complete = (ES2.Exists("tut1")) ? ES2.Load<int>("tut1") : 0;
		tutorial2Complete = (ES2.Exists("tut2")) ? ES2.Load<int>("tut2") : 0;
		tutorial3Complete = (ES2.Exists("tut3")) ? ES2.Load<int>("tut3") : 0;
		tutorial4Complete = (ES2.Exists("tut4")) ? ES2.Load<int>("tut4") : 0;
		playedGamesBeforeTutorial4 = (ES2.Exists("pgb4")) ? ES2.Load<int>("pgb4") : 0;
	}
	
	// Use this for initialization
	void Start () {
		// Phase 1 begins by itself only until tut1 is saved as 1, which happens on the tap after
		// message 21.
		if (tutorial1Complete == 0) {
			// Show blacks, set things, etc
			tutorialColliders.SetActive(true);
			initTutorialPhase(1);
		}
	}

	/// <summary>
	/// Every increment is saved at once, so the count survives the app closing between games.
	/// </summary>
	public void increaseGamesBeforeTutorial4() {
		playedGamesBeforeTutorial4++;
		ES2.Save(playedGamesBeforeTutorial4, "pgb4");
	}
	
	public void slowdownTutorial1() {
		StartCoroutine("waitBeforeSlowdown");
	}
	
	/// <summary>
	/// Time.timeScale also scales WaitForSeconds. At 0.1, the 0.1 second wait lasts about one real
	/// second, after which play continues at 0.35 speed until a later step sets the scale back to
	/// 1.
	/// </summary>
	private IEnumerator waitBeforeSlowdown() {
		Time.timeScale = 0.1f;
		yield return new WaitForSeconds(0.1f);
		Time.timeScale = 0.35f;
	}
	
	/// <summary>
	/// Phases 1 and 2 prepare board steps with tutorialColliders on. Phases 3, 4 and 5 turn all
	/// colliders off, hide every black group and show a centered window with message 51, 70 or 90.
	/// Any other phase value does nothing.
	/// </summary>
	public void initTutorialPhase(int phase){
		if (phase == 1) {
			Plugin.sendFlurry("Tutorial_1_Start");
			tutorialColliders.SetActive(true);
		
			// Allow collider only for the first tutorial step
			fullAreaCollider.SetActive(false);
			tutorialColliderGroup2.SetActive(false);
			tutorialColliderGroup3.SetActive(false);
			tutorialColliderGroup5.SetActive(false);
			tutorialColliderGroup6.SetActive(false);
			tutorialColliderGroup7.SetActive(false);
			tutorialColliderGroup1.SetActive(true);
		
			NGUITools.SetActive(tutorialLabelMatch3more, false);
			NGUITools.SetActive(groupTutorialHand, false);
			NGUITools.SetActive (tutorialBlacksGroup2, false);
			NGUITools.SetActive (tutorialBlacksGroup3, false);
			NGUITools.SetActive (tutorialBlacksGroup_3, false);
			NGUITools.SetActive (tutorialBlacksGroup4, false);
			NGUITools.SetActive (tutorialBlacksGroup5, false);
			NGUITools.SetActive (tutorialBlacksGroup6, false);
			NGUITools.SetActive (tutorialBlacksGroup7, false);
			NGUITools.SetActive (tutorialBlacksGroup1, true);
			
			// Fetched before showTutorialMessage(1). Its hand animation starts the highlight pulse
			// on this tile after two 1x-scaled waits totalling 3 seconds.
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(1);
			
			// Message 1 has no branch in tutorialScreenTapped, and the OK button is hidden below,
			// so a tap here only sets the game area idle.
			showTutorialMessage(1);
		
			// Show window
			NGUITools.SetActive (tutorialMessageWindow, true);
			NGUITools.SetActive (tutorialMessageWindowBlack, false);
			NGUITools.SetActive (tutorialButtonOk, false);
			NGUITools.SetActive (tutorialMagician, true);
			NGUITools.SetActive (tutorialBackground, true);
			NGUITools.SetActive (tutorialLabel, true);
		} else if (phase == 2) {
			Plugin.sendFlurry("Tutorial_2_Start");
			
			// The next getNextMarble call returns newMarbles[41], which leaves the ten entries 41
			// to 50 for this phase.
			nextNewMarble = 40;
			
			tutorialColliders.SetActive(true);
			
			fullAreaCollider.SetActive(false);
			tutorialColliderGroup1.SetActive(false);
			tutorialColliderGroup2.SetActive(false);
			tutorialColliderGroup3.SetActive(false);
			tutorialColliderGroup5.SetActive(false);
			tutorialColliderGroup6.SetActive(false);
			tutorialColliderGroup7.SetActive(false);
			
			// Phase 2 shows the window without relocalizing the label, so the text stays as last
			// set until a message such as 60 is shown.
			NGUITools.SetActive(PanelTutorial, true);
			
			NGUITools.SetActive (tutorialBlacksGroup1, false);
			NGUITools.SetActive (tutorialBlacksGroup2, false);
			NGUITools.SetActive (tutorialBlacksGroup3, false);
			NGUITools.SetActive (tutorialBlacksGroup4, false);
			NGUITools.SetActive (tutorialBlacksGroup5, false);
			NGUITools.SetActive (tutorialBlacksGroup6, false);
			NGUITools.SetActive (tutorialBlacksGroup7, false);
			NGUITools.SetActive (tutorialBlacksGroup_3, true);
		
			// Show window
			NGUITools.SetActive (tutorialMessageWindow, true);
			NGUITools.SetActive (tutorialMessageWindowBlack, false);
			NGUITools.SetActive (tutorialButtonOk, true);
			NGUITools.SetActive (tutorialMagician, true);
			NGUITools.SetActive (tutorialBackground, true);
			NGUITools.SetActive (tutorialLabel, true);
		
			NGUITools.SetActive(tutorialLabelMatch3more, false);
			NGUITools.SetActive(groupTutorialHand, false);
		} else if (phase == 3 || phase == 4 || phase == 5) {
			// Window-only phases. showTutorialWindow then turns on PanelTutorial, the backdrop,
			// the label and the OK button.
			tutorialColliders.SetActive(false);
			
			fullAreaCollider.SetActive(false);
			tutorialColliderGroup1.SetActive(false);
			tutorialColliderGroup2.SetActive(false);
			tutorialColliderGroup3.SetActive(false);
			tutorialColliderGroup5.SetActive(false);
			tutorialColliderGroup6.SetActive(false);
			tutorialColliderGroup7.SetActive(false);
			
			NGUITools.SetActive(PanelTutorial, true);
			
			NGUITools.SetActive (tutorialBlacksGroup1, false);
			NGUITools.SetActive (tutorialBlacksGroup2, false);
			NGUITools.SetActive (tutorialBlacksGroup3, false);
			NGUITools.SetActive (tutorialBlacksGroup4, false);
			NGUITools.SetActive (tutorialBlacksGroup5, false);
			NGUITools.SetActive (tutorialBlacksGroup6, false);
			NGUITools.SetActive (tutorialBlacksGroup7, false);
			NGUITools.SetActive (tutorialBlacksGroup_3, false);
			
			NGUITools.SetActive(groupTutorialHand, false);
			NGUITools.SetActive (tutorialLabelMatch3more, false);
			
			if (phase == 3) {
				showTutorialWindow(51, 1);
			} else if (phase == 4) {
				Plugin.sendFlurry("Tutorial_3_Start");
				showTutorialWindow(70, 1);
				// Moves tutorialActive outside the 2 to 22 range, so NextTutorialStep calls only
				// count upward here. Phase 5 does the same with 100.
				tutorialActive = 90;
			} else if (phase == 5) {
				Plugin.sendFlurry("Tutorial_4_Start");
				showTutorialWindow(90, 1);
				tutorialActive = 100;
			}
			
		}
	}
	
	/// <summary>
	/// Sets the label from "tutorial" plus the number (60 reads key "tutorial60") and then applies
	/// that message's side effects. Numbers with no branch below, such as 3, 74, 94, 99 and 100,
	/// only change the text.
	/// </summary>
	public void showTutorialMessage(int message) {
		lastShownMessage = message;
		tutorialLabelLocalize.key = "tutorial" + message;
		tutorialLabelLocalize.Localize();
		
		if (message == 1) {
			Plugin.startFlurryTimed("Tutorial_1_Step_1");
			activeHandAnimation = 1;
			// Started by name so that StopHandAnimation can stop it with the same string.
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 2) {
			// show collider for whole screen
			
			Plugin.endFlurryTimed("Tutorial_1_Step_1");
			// Restores normal speed while the three tiles pulse. The following tap lowers it to
			// 0.4 while matches clear.
			Time.timeScale = 1;
			fullAreaCollider.SetActive(true);
			NGUITools.SetActive (tutorialButtonOk, true);
			
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(1);
			// PingPong makes the highlight clip play forward and back repeatedly. Tiles 1, 11 and
			// 12 pulse together until the tap on this message stops them.
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			highlightableTile2 = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(11);
			highlightableTile2.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile2.animation.Play("TileHighlight");
			
			highlightableTile3 = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(12);
			highlightableTile3.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile3.animation.Play("TileHighlight");
			
			// The hand group is placed here and the hand reset to the group origin because branch
			// 8 of AnimateTutorialHand shows and plays it without moving it.
			groupTutorialHand.transform.localPosition = new Vector3(128, 328, groupTutorialHand.transform.localPosition.z);
			tutorialHand.transform.localPosition = new Vector3(0, 0, 0);
			activeHandAnimation = 8;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 4) {
			// Marks the game area's tiles ready before the next move is hinted. tilesReady is set
			// nowhere else in this class.
			_scriptGameAreaSinglePlayer.tilesReady = true;
			
			Plugin.startFlurryTimed("Tutorial_1_Step_2");
			fullAreaCollider.SetActive(false);
			
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(2);
			activeHandAnimation = 2;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 5) {
			Plugin.endFlurryTimed("Tutorial_1_Step_2");
			fullAreaCollider.SetActive(true);
		} else if (message == 6) {
			Plugin.startFlurryTimed("Tutorial_1_Step_3");
			fullAreaCollider.SetActive(false);
			
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(3);
			activeHandAnimation = 3;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 7) {
			Plugin.endFlurryTimed("Tutorial_1_Step_3");
			fullAreaCollider.SetActive(true);
		} else if (message == 8) {
			Plugin.startFlurryTimed("Tutorial_1_Step_4");
			
			NGUITools.SetActive (tutorialButtonOk, true);
			groupTutorialHand.transform.localPosition = new Vector3(128, 328, groupTutorialHand.transform.localPosition.z);
			tutorialHand.transform.localPosition = new Vector3(0, 0, 0);
			activeHandAnimation = 8;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 9) {
			Plugin.endFlurryTimed("Tutorial_1_Step_4");
			// Ends the free play started by the tap on message 8 and swaps overlay _3 for group 4.
			// The tap on this message then reloads tile layout 2.
			_scriptGameAreaSinglePlayer.StopTutorialFreePlay();
		
			// Allow collider for the whole screen
			fullAreaCollider.SetActive(true);
		
			NGUITools.SetActive (tutorialBlacksGroup_3, false);
			NGUITools.SetActive (tutorialBlacksGroup4, true);
		
			NGUITools.SetActive (tutorialLabel, true);
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 10) {
			Plugin.startFlurryTimed("Tutorial_1_Step_5");
			
			fullAreaCollider.SetActive(false);
		
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(4);
			activeHandAnimation = 4;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 11) {
			Plugin.endFlurryTimed("Tutorial_1_Step_5");
			Time.timeScale = 1;
		
			// Five tiles pulse at once. Tile 4 was also the hand target of animation 4 started by
			// message 10.
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(13);
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			highlightableTile2 = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(4);
			highlightableTile2.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile2.animation.Play("TileHighlight");
			
			highlightableTile3 = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(14);
			highlightableTile3.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile3.animation.Play("TileHighlight");
			
			highlightableTile4 = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(15);
			highlightableTile4.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile4.animation.Play("TileHighlight");
			
			highlightableTile5 = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(16);
			highlightableTile5.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile5.animation.Play("TileHighlight");
			
			fullAreaCollider.SetActive(true);
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 12) {
			Plugin.startFlurryTimed("Tutorial_1_Step_6");
			
			fullAreaCollider.SetActive(false);
		
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(5);
			activeHandAnimation = 5;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 13) {
			Plugin.endFlurryTimed("Tutorial_1_Step_6");
		} else if (message == 14) {
			// allow collider for whole screen
			fullAreaCollider.SetActive(true);

			// Show window
			NGUITools.SetActive (tutorialMagician, true);
			NGUITools.SetActive (tutorialBackground, true);
			NGUITools.SetActive (tutorialLabel, true);
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 15) {
			Plugin.startFlurryTimed("Tutorial_1_Step_7");
			
			fullAreaCollider.SetActive(false);
			
			highlightableTile = _scriptGameAreaSinglePlayer.getTutorialHighlightableTile(6);
			activeHandAnimation = 6;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 16) {
			Plugin.endFlurryTimed("Tutorial_1_Step_7");
		} else if (message == 17) {
			Plugin.startFlurryTimed("Tutorial_1_Step_8");
		} else if (message == 18) {
			Plugin.endFlurryTimed("Tutorial_1_Step_8");
			
			// Ends the free play started by the tap on message 16. The full-screen collider then
			// lets the next tap reach tutorialScreenTapped.
			_scriptGameAreaSinglePlayer.StopTutorialFreePlay();
		
			// Allow collider for the whole screen
			fullAreaCollider.SetActive(true);
		
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 19) {
			Plugin.startFlurryTimed("Tutorial_1_Step_9");
			
			fullAreaCollider.SetActive(false);
			
			NGUITools.SetActive (tutorialButtonOk, false);
			NGUITools.SetActive (tutorialLabel, false);
			 
			// Reuses the match counter label with a fixed key. increaseMatches rewrites that key
			// after each match.
			tutorialLabelMatch3moreLocalize.key = "tutorialMatch2more";
			tutorialLabelMatch3moreLocalize.Localize();
			
			NGUITools.SetActive(tutorialLabelMatch3more, true);
			_scriptGameAreaSinglePlayer.StartTutorialFreePlay();
		} else if (message == 20) {
			Plugin.endFlurryTimed("Tutorial_1_Step_9");
			_scriptGameAreaSinglePlayer.StopTutorialFreePlay();
			
			NGUITools.SetActive (tutorialLabel, true);
			
			// Message 20 ends free play, leaves bomb mode, hides overlay _3 and shows
			// PanelBlackWindows before the final two taps of tutorial 1.
			_scriptGameAreaSinglePlayer.deactivateTutorialBombMode();
		
			// Allow collider for the whole screen
			fullAreaCollider.SetActive(true);
		
			NGUITools.SetActive (tutorialBlacksGroup_3, false);
			NGUITools.SetActive (PanelBlackWindows, true);
		
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 21) {
			// Loads tile layout 2 for the final message. Tapping it saves tut1 and hands control
			// back to the game area.
			_scriptGameAreaSinglePlayer.initTilesTutorial(2);
		} else if (message == 60) {
			Plugin.startFlurryTimed("Tutorial_2_Step_1");
			// Puts NextTutorialStep in the 20s range. Its next two calls reach 21 (message 63
			// after 2 seconds) and 22 (message 65 after 1 second).
			tutorialActive = 20;
			
			tutorialMessageWindow.transform.localPosition = positionTop;
			
			// Allow collider for the whole screen
			fullAreaCollider.SetActive(true);
			
			NGUITools.SetActive (tutorialBlacksGroup_3, true);
			// Overlay _3 is shown without its bottom strip for tutorial 2.
			NGUITools.SetActive (tutorialBlacksGroup_3_BottomBlack, false);
			
			// Show window
			NGUITools.SetActive (tutorialMagician, true);
			NGUITools.SetActive (tutorialBackground, true);
			NGUITools.SetActive (tutorialLabel, true);
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 61) {
			fullAreaCollider.SetActive(false);
			activeHandAnimation = 10;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 62) {
			Plugin.endFlurryTimed("Tutorial_2_Step_1");
			
			fullAreaCollider.SetActive(true);
			
			// The group clip is stopped before the group is hidden, so the next branch that shows
			// it starts from a rewound clip.
			groupTutorialHand.animation.Stop();
			NGUITools.SetActive(groupTutorialHand, false);
		} else if (message == 63) {
			Plugin.startFlurryTimed("Tutorial_2_Step_2");
			
			fullAreaCollider.SetActive(true);
			
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 64) {
			fullAreaCollider.SetActive(false);
			activeHandAnimation = 11;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 65) {
			Plugin.endFlurryTimed("Tutorial_2_Step_2");
			
			fullAreaCollider.SetActive(true);
			
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 66) {
			fullAreaCollider.SetActive(true);
			
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 72) {
			Plugin.endFlurryTimed("Tutorial_3_Step_1");
			Plugin.startFlurryTimed("Tutorial_3_Step_2");
			
			activeHandAnimation = 13;
			StartCoroutine ("AnimateTutorialHand");

			// Enable only second boost panel button
			_scriptAnimationsSinglePlayer.buttonBoost1.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonBigBoost1.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonBoost2.isEnabled = true;
		} else if (message == 73) {
			tutorialMessageWindow.transform.localPosition = positionBelowCenter;
			
			Plugin.endFlurryTimed("Tutorial_3_Step_2");
			StopHandAnimation();
			
			_scriptAnimationsSinglePlayer.buttonBoost1.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonBoost2.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonBigBoost1.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonBigBoost2.isEnabled = false;
			// Shows a zero price and then flashes it through highlightBoostPrice, which starts
			// changing colours after a 2 second scaled wait.
			_scriptAnimationsSinglePlayer.boostPrice.text = "0";
			StartCoroutine ("highlightBoostPrice");
			
			NGUITools.SetActive (tutorialButtonOk, true);
		} else if (message == 92) {
			// Only the page-2 shop button stays usable while hand animation 16 points at it. The
			// window moves to positionAboveBottom.
			_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonShopToPage2.isEnabled = true;
			
			tutorialMessageWindow.transform.localPosition = positionAboveBottom;
			
			Plugin.endFlurryTimed("Tutorial_4_Step_1");
			Plugin.startFlurryTimed("Tutorial_4_Step_2");
			
			activeHandAnimation = 16;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 93) {
			Plugin.endFlurryTimed("Tutorial_4_Step_2");
			Plugin.startFlurryTimed("Tutorial_4_Step_3");
			
			StopHandAnimation();
			fullAreaCollider.SetActive(true);
			NGUITools.SetActive(tutorialButtonOk, true);
		} else if (message == 95) {
			Plugin.endFlurryTimed("Tutorial_4_Step_3");
			Plugin.startFlurryTimed("Tutorial_4_Step_4");
			
			// Enable back button
			_scriptAnimationsSinglePlayer.enableShopClose();
			
			activeHandAnimation = 18;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 96) {
			_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonProgressBar.isEnabled = false;
			
			Plugin.endFlurryTimed("Tutorial_4_Step_4");
			Plugin.startFlurryTimed("Tutorial_4_Step_5");
			
			
			// The window is hidden for this step, so only hand animation 19 is shown. Message 98
			// shows the window again at the center with the OK button.
			NGUITools.SetActive (tutorialMessageWindow, false);
			activeHandAnimation = 19;
			StartCoroutine ("AnimateTutorialHand");
		} else if (message == 97) {
			Plugin.endFlurryTimed("Tutorial_4_Step_5");
			Plugin.startFlurryTimed("Tutorial_4_Step_6");
		} else if (message == 98) {
			Plugin.endFlurryTimed("Tutorial_4_Step_6");
			Plugin.startFlurryTimed("Tutorial_4_Step_7");
			
			tutorialMessageWindow.transform.localPosition = positionCenter;
			
			NGUITools.SetActive (tutorialMessageWindow, true);
			NGUITools.SetActive (tutorialButtonOk, true);
			fullAreaCollider.SetActive(true);
		}
	}
	
	/// <summary>
	/// Every tap hides the OK button and sets the game area idle before acting on lastShownMessage.
	/// Some branches clear hints and start free play, some show the next message or window, and 21,
	/// 66 and 100 save their tutorial as complete.
	/// </summary>
	public void tutorialScreenTapped() {
		NGUITools.SetActive (tutorialButtonOk, false);
		
		_scriptGameAreaSinglePlayer.idle = true;
		
		// StopHandAnimation stops tile 1, held in highlightableTile. The checks below stop the
		// other tiles highlighted by message 2, which are tiles 11 and 12 in fields 2 and 3.
		if (lastShownMessage == 2) {
			StopHandAnimation();
			if (highlightableTile2 != null) {
				highlightableTile2.animation.Stop();
				highlightableTile2 = null;
			}
			if (highlightableTile3 != null) {
				highlightableTile3.animation.Stop();
				highlightableTile3 = null;
			}
			if (highlightableTile4 != null) {
				highlightableTile4.animation.Stop();
				highlightableTile4 = null;
			}
			if (highlightableTile5 != null) {
				highlightableTile5.animation.Stop();
				highlightableTile5 = null;
			}
			groupTutorialHand.transform.localPosition = new Vector3(0, 0, groupTutorialHand.transform.localPosition.z);
			
			Time.timeScale = 0.4f;
			// Blocks clear and the step advances only when the board has matches. Without a match
			// the game stays at 0.4 speed with message 2 still current. With one, the 2 second
			// scaled wait in the next step lasts about 5 real seconds (2 / 0.4).
			if (_scriptGameAreaSinglePlayer.hasMatches()) {
				_scriptGameAreaSinglePlayer.deleteAndCreateBlocks();
				// Message 3 is shown before NextTutorialStep, whose first call raises
				// tutorialActive from 1 to 2 and shows message 4 after the wait.
				showTutorialMessage(3);
				StartCoroutine("NextTutorialStep");
			}
		} else if (lastShownMessage == 8) {
			StopHandAnimation();
			groupTutorialHand.transform.localPosition = new Vector3(0, 0, groupTutorialHand.transform.localPosition.z);
			
			// Board input reopens for free play. The full-screen collider goes off and the match
			// counter label replaces the message text.
			fullAreaCollider.SetActive(false);
		
			NGUITools.SetActive (tutorialBlacksGroup3, false);
			NGUITools.SetActive (tutorialBlacksGroup_3, true);
			
			NGUITools.SetActive (tutorialLabel, false);
			NGUITools.SetActive (tutorialLabelMatch3more, true);
			 
			_scriptGameAreaSinglePlayer.StartTutorialFreePlay();
		} else if (lastShownMessage == 9) {
			_scriptGameAreaSinglePlayer.initTilesTutorial(2);
			StartCoroutine("NextTutorialStep");
		} else if (lastShownMessage == 11) {
			// At 0.6 speed, the 2 second wait in the next step lasts about 3.3 real seconds.
			Time.timeScale = 0.6f;
			if (_scriptGameAreaSinglePlayer.hasMatches()) {
				_scriptGameAreaSinglePlayer.deleteAndCreateBlocks();
				StartCoroutine("NextTutorialStep");
			}
		} else if (lastShownMessage == 14) {
			_scriptGameAreaSinglePlayer.initTilesTutorial(2);
			StartCoroutine("NextTutorialStep");
		} else if (lastShownMessage == 16) {
			StopHandAnimation();
			// The hint for message 15 is cleared, and black and collider group 7 give way to
			// overlay _3 without its bottom strip for free play.
			NGUITools.SetActive(groupTutorialHand, false);
			
			NGUITools.SetActive(tutorialBlacksGroup7, false);
			NGUITools.SetActive(tutorialColliderGroup7, false);
			NGUITools.SetActive (tutorialBlacksGroup_3, true);
			NGUITools.SetActive(tutorialBlacksGroup_3_BottomBlack, false);
			
			// Message 17's branch only starts a timed event, so free play begins with the text
			// changed and no other setup.
			showTutorialMessage(17);
			
			StartCoroutine("NextTutorialStep");
			 
			_scriptGameAreaSinglePlayer.StartTutorialFreePlay();
		} else if (lastShownMessage == 18) {
			NGUITools.SetActive (tutorialButtonOk, true);
			showTutorialMessage(19);
		} else if (lastShownMessage == 20) {
			NGUITools.SetActive (tutorialButtonOk, true);
			showTutorialMessage(21);
		} else if (lastShownMessage == 21) {
			Plugin.sendFlurry("Tutorial_1_Complete");
			
			// Saving tut1 as 1 is what keeps Start from running phase 1 on later launches.
			ES2.Save(1, "tut1");
			tutorial1Complete = 1;
			tutorialColliders.SetActive(false);
			NGUITools.SetActive (tutorialMessageWindow, false);
			
			_scriptGameAreaSinglePlayer.firstGameAfterTutorial();
		} else if (lastShownMessage == 50) {
			// Messages 50 and 51 both close the window. hideTutorialWindow also calls
			// firstGameCompleted when the last message is 51.
			hideTutorialWindow();
		} else if (lastShownMessage == 51) {
			hideTutorialWindow();
		} else if (lastShownMessage == 60) {
			showTutorialMessage(61);
		} else if (lastShownMessage == 63) {
			showTutorialMessage(64);
		} else if (lastShownMessage == 65) {
			showTutorialMessage(66);
		} else if (lastShownMessage == 66) {
			Plugin.sendFlurry("Tutorial_2_Complete");
			
			ES2.Save(1, "tut2");
			tutorial2Complete = 1;
			tutorialColliders.SetActive(false);
			NGUITools.SetActive (PanelTutorial, false);
			
			_scriptGameAreaSinglePlayer.continueGameAfterTutorial2();
		} else if (lastShownMessage == 70) {
			Plugin.startFlurryTimed("Tutorial_3_Step_1");
			
			// Window 71 goes to the bottom position without the backdrop or OK button, and boost
			// button 1 is enabled while hand animation 12 points near it.
			showTutorialWindow(71, 3);
			
			NGUITools.SetActive (tutorialMessageWindowBlack, false);
			NGUITools.SetActive (tutorialButtonOk, false);
		
			activeHandAnimation = 12;
			StartCoroutine ("AnimateTutorialHand");

			_scriptAnimationsSinglePlayer.buttonBoost1.isEnabled = true;
		} else if (lastShownMessage == 73) {
			showTutorialMessage(74);
			
			activeHandAnimation = 14;
			StartCoroutine ("AnimateTutorialHand");
			
			_scriptAnimationsSinglePlayer.buttonBoost1.isEnabled = false;
			_scriptAnimationsSinglePlayer.buttonBoost2.isEnabled = false;
			// buttonPlay needs a GetComponent lookup to reach its UIButton, unlike the other
			// buttons, which are used directly.
			_scriptAnimationsSinglePlayer.buttonPlay.GetComponent<UIButton>().isEnabled = true;
		} else if (lastShownMessage == 90) {
			Plugin.startFlurryTimed("Tutorial_4_Step_1");
			
			_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = true;
			
			showTutorialWindow(91, 1);
			
			NGUITools.SetActive (tutorialMessageWindowBlack, false);
			NGUITools.SetActive (tutorialButtonOk, false);
			
			activeHandAnimation = 15;
			StartCoroutine ("AnimateTutorialHand");

			_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = true;
		} else if (lastShownMessage == 93) {
			// Unlocks the free item before message 94, which is shown with neither backdrop nor OK
			// button.
			_scriptAnimationsSinglePlayer.unlockTutorial4FreeItem();
			showTutorialMessage(94);
			NGUITools.SetActive (tutorialMessageWindowBlack, false);
			NGUITools.SetActive (tutorialButtonOk, false);
		} else if (lastShownMessage == 98) {
			NGUITools.SetActive (tutorialButtonOk, true);
			showTutorialMessage(99);
		} else if (lastShownMessage == 99) {
			NGUITools.SetActive (tutorialButtonOk, true);
			showTutorialMessage(100);
		} else if (lastShownMessage == 100) {
			Plugin.endFlurryTimed("Tutorial_4_Step_7");
			 
			_scriptAnimationsSinglePlayer.enableFirstPanelButtons();
			_scriptAnimationsSinglePlayer.enableBoostPanelButtons();

			int multiplierItem0;
			// Adds one to the saved multiplier0 count. A missing key counts as 0, so the first
			// completion saves 1, and a saved 2 becomes 3.
			multiplierItem0 = ((ES2.Exists("multiplier0") ? ES2.Load<int>("multiplier0") : 0));
			// Save that we now have item for this
			ES2.Save(1, "item10003");
			// Increase bomb multiplier by 1
			ES2.Save(multiplierItem0 + 1, "multiplier0");
			
			ES2.Save(1, "tut4");
			tutorial4Complete = 1;
			Plugin.sendFlurry("Tutorial_4_Complete");
			tutorialColliders.SetActive(false);
			NGUITools.SetActive (PanelTutorial, false);
			// Tutorial 4 finishes here. Panel buttons are re-enabled, tut4 is saved, the tutorial
			// colliders and panel are hidden and the game area continues.
			_scriptGameAreaSinglePlayer.continueGameAfterTutorial4();
		}
	}
	
	public void highlightFreeItem() {
		// Points the hand at the free item with animation 17. It starts without StopHandAnimation,
		// so any hint still running keeps going alongside it.
		activeHandAnimation = 17;
		StartCoroutine ("AnimateTutorialHand");
	}
	
	/// <summary>
	/// Finishes tutorial 3. It re-enables the boost buttons, clears the hand, saves tut3, resets
	/// tutorialActive to 0 and closes the window.
	/// </summary>
	public void completeTutorial3() {
		_scriptAnimationsSinglePlayer.enableBoostPanelButtons();
		
		StopHandAnimation();
		
		Plugin.sendFlurry("Tutorial_3_Complete");
			
		ES2.Save(1, "tut3");
		tutorial3Complete = 1;
		
		tutorialActive = 0;
		hideTutorialWindow();
	}
	
	/// <summary>
	/// Increments tutorialActive first and then runs the branch for the new value. Branches exist
	/// for 2 to 9, 21 and 22, and any other value only counts. Waits use scaled time, so the 2
	/// second pauses stretch when a tap has lowered Time.timeScale, and most branches set it back
	/// to 1 afterwards.
	/// </summary>
	public IEnumerator NextTutorialStep() {
		tutorialActive++;
		
		if (tutorialActive == 2) {
			yield return new WaitForSeconds(2);
			
			Time.timeScale = 1;
			
			// The new black and collider groups go on first, and the old ones go off only after a
			// 0.005 second wait, so the board is never left with neither group shown.
			NGUITools.SetActive (tutorialBlacksGroup2, true);
			NGUITools.SetActive(tutorialColliderGroup2, true);
			yield return new WaitForSeconds(0.005f);
			NGUITools.SetActive (tutorialBlacksGroup1, false);
			NGUITools.SetActive(tutorialColliderGroup1, false);
			showTutorialMessage(4);
		} else if (tutorialActive == 3) {
			yield return new WaitForSeconds(2);
		
			Time.timeScale = 1;
			
			NGUITools.SetActive (tutorialBlacksGroup3, true);
			NGUITools.SetActive(tutorialColliderGroup3, true);
			yield return new WaitForSeconds(0.005f);
			NGUITools.SetActive (tutorialBlacksGroup2, false);
			NGUITools.SetActive(tutorialColliderGroup2, false);
			showTutorialMessage(6);
		} else if (tutorialActive == 4) {
			yield return new WaitForSeconds(2);
		
			Time.timeScale = 1;
			NGUITools.SetActive(tutorialColliderGroup3, false);
			// Step 4 removes only collider group 3. Black group 3 stays until the tap on message 8
			// swaps it for group _3.
			showTutorialMessage(8);
		} else if (tutorialActive == 5) {
			// Step 5 has no wait. It swaps black group 4 for 5, enables collider group 5, loads
			// tile layout 3 and shows message 10 in the same frame.
			NGUITools.SetActive (tutorialBlacksGroup4, false);
			NGUITools.SetActive (tutorialBlacksGroup5, true);
			
			NGUITools.SetActive(tutorialColliderGroup5, true);
			
			_scriptGameAreaSinglePlayer.initTilesTutorial(3);
			
			showTutorialMessage(10);
		} else if (tutorialActive == 6) {
			yield return new WaitForSeconds(2);
		
			Time.timeScale = 1;
			
			NGUITools.SetActive (tutorialBlacksGroup6, true);
			NGUITools.SetActive(tutorialColliderGroup6, true);
			yield return new WaitForSeconds(0.005f);
			NGUITools.SetActive (tutorialBlacksGroup5, false);
			NGUITools.SetActive(tutorialColliderGroup5, false);
			showTutorialMessage(12);
		} else if (tutorialActive == 7) {
			yield return new WaitForSeconds(2);
		
			// Step 7 brings back black group 4 without a collider group and leaves Time.timeScale
			// as it was.
			NGUITools.SetActive (tutorialBlacksGroup4, true);
			yield return new WaitForSeconds(0.005f);
			NGUITools.SetActive (tutorialBlacksGroup6, false);
			NGUITools.SetActive(tutorialColliderGroup6, false);
			showTutorialMessage(14);
		} else if (tutorialActive == 8) {
			NGUITools.SetActive (tutorialBlacksGroup7, true);
			NGUITools.SetActive(tutorialColliderGroup7, true);
			yield return new WaitForSeconds(0.005f);
			NGUITools.SetActive (tutorialBlacksGroup4, false);
			
			// Layout 4 is loaded before message 15 so its hint targets tile 6 of the new board.
			_scriptGameAreaSinglePlayer.initTilesTutorial(4);
			
			showTutorialMessage(15);
		} else if (tutorialActive == 9) {
			Time.timeScale = 1;
			
			// The group is placed before animation 7 is chosen, because that branch only shows the
			// hand and plays the clip.
			groupTutorialHand.transform.localPosition = new Vector3(41, 222, groupTutorialHand.transform.localPosition.z);
			tutorialHand.transform.localPosition = new Vector3(0, 0, 0);
			activeHandAnimation = 7;
			StartCoroutine ("AnimateTutorialHand");
		} else if (tutorialActive == 21) {
			// Show messages with delay
			yield return new WaitForSeconds(2);
			showTutorialMessage(63);
		} else if (tutorialActive == 22) {
			// The full-screen collider goes on before the 1 second wait, so taps during the pause
			// reach tutorialScreenTapped.
			fullAreaCollider.SetActive(true);
			
			groupTutorialHand.animation.Stop();
			NGUITools.SetActive(groupTutorialHand, false);
			
			yield return new WaitForSeconds(1);
			
			showTutorialMessage(65);
		}
	}
	
	/// <summary>
	/// Resets all hand state. It clears the selection to 0, stops both clips, clears the
	/// highlighted tile, hides the group, zeroes the rotation and stops every AnimateTutorialHand
	/// run by name. The rotation reset matters because branches 14 to 19 rotate the group, while 7,
	/// 8 and 10 to 13 play it without setting a rotation.
	/// </summary>
	public void StopHandAnimation() {
		activeHandAnimation = 0;
		groupTutorialHand.animation.Stop();
		tutorialHand.animation.Stop();
		if (highlightableTile != null) {
			highlightableTile.animation.Stop();
			highlightableTile = null;
		}
		NGUITools.SetActive(groupTutorialHand, false);
		
		Quaternion rot1 = Quaternion.identity;
 		rot1.eulerAngles = new Vector3(0,0,0);
 		groupTutorialHand.transform.localRotation = rot1;
		
		StopCoroutine ("AnimateTutorialHand");
	}
	
	/// <summary>
	/// Plays one hand hint, chosen by activeHandAnimation when the coroutine starts. Branches 1 to
	/// 6 move the inner hand, wait, start the pulse on highlightableTile and play a directional
	/// clip on the hand. Branches 7, 8 and 10 to 19 play the up-and-down clip on the whole group.
	/// </summary>
	public IEnumerator AnimateTutorialHand() {
		if (activeHandAnimation == 1) {
			
			yield return new WaitForSeconds(2);
			
			// Animate tutorial hand
			tutorialHand.transform.localPosition = new Vector3(42, 190, tutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(1);
			
			// highlightableTile is read here, after both waits, so it must still hold the tile
			// then. StopHandAnimation clears it, but it also stops this coroutine.
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			tutorialHand.animation.Play("tutorial-hand-left-to-right");
		} else if (activeHandAnimation == 2) {
			
			yield return new WaitForSeconds(1);
			
			// Animate tutorial hand
			tutorialHand.transform.localPosition = new Vector3(122, 230, tutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(1);
			
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			tutorialHand.animation.Play("tutorial-hand-up-to-down");
		} else if (activeHandAnimation == 3) {
			
			yield return new WaitForSeconds(1);
			
			// Animate tutorial hand
			tutorialHand.transform.localPosition = new Vector3(2, 108, tutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(1);
			
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			tutorialHand.animation.Play("tutorial-hand-right-to-left");
		} else if (activeHandAnimation == 4) {
			
			yield return new WaitForSeconds(1);
			
			// Animate tutorial hand
			tutorialHand.transform.localPosition = new Vector3(82, 148, tutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(1);
			
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			tutorialHand.animation.Play("tutorial-hand-left-to-right-2");
		} else if (activeHandAnimation == 5) {
			
			yield return new WaitForSeconds(1);
			
			// Animate tutorial hand
			tutorialHand.transform.localPosition = new Vector3(2, 270, tutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(1);
			
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			tutorialHand.animation.Play("tutorial-hand-down-to-up");
		} else if (activeHandAnimation == 6) {
			
			yield return new WaitForSeconds(1);
			
			// Animate tutorial hand
			tutorialHand.transform.localPosition = new Vector3(124, 145, tutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(1);
			
			highlightableTile.animation.clip.wrapMode = WrapMode.PingPong;
			highlightableTile.animation.Play("TileHighlight");
			
			tutorialHand.animation.Play("tutorial-hand-right-to-left-2");
		} else if (activeHandAnimation == 7) {
			
			yield return new WaitForSeconds(1.5f);
			
			// Animate tutorial hand
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 8) {
			
			// Animate tutorial hand
			NGUITools.SetActive(groupTutorialHand, true);
			tutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 10) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(1, 222, groupTutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 11) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(81, 262, groupTutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 12) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(-70, 135, groupTutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 13) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(-2, 135, groupTutorialHand.transform.localPosition.z);
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 14) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(-50, 110, groupTutorialHand.transform.localPosition.z);
			
			Quaternion rot1 = Quaternion.identity;
	 		rot1.eulerAngles = new Vector3(0,0,180);
	 		groupTutorialHand.transform.localRotation = rot1;
			
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 15) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			int cameraHeight = (ES2.Exists("generalManualHeight") ? ES2.Load<int>("generalManualHeight") : 480);
			groupTutorialHand.transform.localPosition = new Vector3(110, (cameraHeight - 80), groupTutorialHand.transform.localPosition.z);
			
			Quaternion rot1 = Quaternion.identity;
	 		rot1.eulerAngles = new Vector3(0,0,315);
	 		groupTutorialHand.transform.localRotation = rot1;
			
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 16) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(112, 150, groupTutorialHand.transform.localPosition.z);
			
			Quaternion rot1 = Quaternion.identity;
	 		rot1.eulerAngles = new Vector3(0,0,315);
	 		groupTutorialHand.transform.localRotation = rot1;
			
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 17) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(55, 180, groupTutorialHand.transform.localPosition.z);
			
			Quaternion rot1 = Quaternion.identity;
	 		// -45 degrees gives the same orientation as the 315 used in branches 15 and 16.
	 		rot1.eulerAngles = new Vector3(0,0,-45);
	 		groupTutorialHand.transform.localRotation = rot1;
			
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 18) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(-115, 380, groupTutorialHand.transform.localPosition.z);
			
			Quaternion rot1 = Quaternion.identity;
	 		// Rotation is set to 0 explicitly because an earlier branch may have left the group
	 		// turned.
	 		rot1.eulerAngles = new Vector3(0,0,0);
	 		groupTutorialHand.transform.localRotation = rot1;
			
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		} else if (activeHandAnimation == 19) {
			
			yield return new WaitForSeconds(0.25f);
			
			// Animate tutorial hand
			groupTutorialHand.transform.localPosition = new Vector3(-30, 110, groupTutorialHand.transform.localPosition.z);
			
			Quaternion rot1 = Quaternion.identity;
	 		rot1.eulerAngles = new Vector3(0,0,180);
	 		groupTutorialHand.transform.localRotation = rot1;
			
			NGUITools.SetActive(groupTutorialHand, true);
			groupTutorialHand.animation.Rewind();
			
			yield return new WaitForSeconds(0.25f);
			
			groupTutorialHand.animation.Play("tutorial-hand-up-and-down");
		}
	}
	
	/// <summary>
	/// Counts a free-play match and updates the label. After 1 match the key becomes
	/// "tutorialMatch2more", after 2 "tutorialMatch1more", and at 3 the label is hidden instead.
	/// </summary>
	public void increaseMatches() {
		tutorialMadeMatches++;
		
		if (tutorialMadeMatches == 3) {
			NGUITools.SetActive(tutorialLabelMatch3more, false);
		} else {
			tutorialLabelMatch3moreLocalize.key = "tutorialMatch" + (3-tutorialMadeMatches) + "more";
			tutorialLabelMatch3moreLocalize.Localize();
		}
	}
	
	/// <summary>
	/// Pre-increments, so each call returns the next array entry. The array has 51 entries (indices
	/// 0 to 50), so at most 51 calls fit from the start and 10 after phase 2 sets the index to 40.
	/// </summary>
	public int getNextMarble() {
		// Add 1 to next and return that marble
		nextNewMarble++;
		return newMarbles[nextNewMarble];
	}
	
	/// <summary>
	/// Unlike showTutorialMessage, this runs no per-message steps. It always shows the panel,
	/// backdrop and OK button, and it records the message so a tap on it is routed by
	/// tutorialScreenTapped.
	/// </summary>
	public void showTutorialWindow(int message, int position) {
		NGUITools.SetActive(PanelTutorial, true);
		
		lastShownMessage = message;
		tutorialLabelLocalize.key = "tutorial" + message;
		tutorialLabelLocalize.Localize();
		
		// Position values other than 1, 2 and 3 leave the window where it was.
		switch (position) {
		case 1:
			tutorialMessageWindow.transform.localPosition = positionCenter;
			break;
		case 2:
			tutorialMessageWindow.transform.localPosition = positionTop;
			break;
		case 3:
			tutorialMessageWindow.transform.localPosition = positionBottom;
			break;
		}
		
		NGUITools.SetActive (tutorialMessageWindow, true);
		NGUITools.SetActive (tutorialMessageWindowBlack, true);
		NGUITools.SetActive (tutorialButtonOk, true);
		NGUITools.SetActive (tutorialMagician, true);
		NGUITools.SetActive (tutorialBackground, true);
		NGUITools.SetActive (tutorialLabel, true);
	}
	
	public void hideTutorialWindow() {
		NGUITools.SetActive (tutorialMessageWindow, false);
		// lastShownMessage still holds 51 when the tap on that window lands here, so the first
		// game is reported complete only from that window.
		if (lastShownMessage == 51) {
			_scriptAnimationsSinglePlayer.firstGameCompleted();
		}
		
		NGUITools.SetActive (PanelTutorial, false);
	}
	
	/// <summary>
	/// Waits 2 scaled seconds, then steps the price label through sixteen colour changes 0.05
	/// seconds apart, about 2.75 scaled seconds in total, and ends on opaque white.
	/// </summary>
	private IEnumerator highlightBoostPrice() {
		yield return new WaitForSeconds(2);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.94f, 0.73f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 0.9f, 0.45f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.75f, 1f, 0.44f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 1f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.9f, 0.58f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 0.9f, 0.45f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.75f, 1f, 0.44f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 1f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.9f, 0.58f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 0.9f, 0.45f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.75f, 1f, 0.44f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 1f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.9f, 0.58f, 1f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 0.9f, 0.45f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(0.75f, 1f, 0.44f, 1f);
		yield return new WaitForSeconds(0.05f);
		_scriptAnimationsSinglePlayer.boostPrice.color = new Color(1f, 1f, 1f, 1f);
	}
}
