/*
 * Tracks the player's total magic points, level and multiplier, saves them through ES2, and drives
 * the top-left points panel, the statistics view and the level-up popup. addMagicPoints does the
 * bookkeeping first: it updates totals, level, gems and boosts, and sets playerLeveledUp and
 * levelUpOverflowPoints. animateMagicPointIncrease then replays the gain on the slider and, after
 * a level-up, starts the popup. The popup runs as a chain: fade in, open, close click, fade out,
 * then ClosePopUpLevelUp, which either counts up the overflow points or resumes the end-game or
 * mission flow. Most steps check the shared calculationsSkipped flag on AnimationsSinglePlayer;
 * when it is set they clear it and stop.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour {

	public GameObject shopItemManager;
	private ShopItemManager _scriptShopItemManager;

	public GameObject GameArea;
	private AnimationsSinglePlayer _scriptAnimationsSinglePlayer;

	public GameObject Missions;
	private MissionManager _scriptMissionManager;

	public GameObject BoostItemManager;
	private BoostItemHandler _scriptBoostItemHandler;

	/// <summary>
	/// Set by addMagicPoints and read by animateMagicPointIncrease to pick the level-up branch;
	/// ClosePopUpLevelUp clears it.
	/// </summary>
	public bool playerLeveledUp;
	public ulong totalPoints;
	/// <summary>
	/// Points left past the new level's lower border after a level-up. ClosePopUpLevelUp animates
	/// them when they are above zero, and continueGameEndAnimations zeroes them.
	/// </summary>
	public ulong levelUpOverflowPoints;
	
	public int generalLevel = 1;
	public int generalMultiplier = 1;
	/// <summary>
	/// True from the moment the popup opens until ClosePopUpLevelUp runs; read through
	/// getPopupLevelUpOpen.
	/// </summary>
	bool popupLevelUpOpen;

	/// <summary>
	/// Carries the caller's request to resume the end-game sequence across the popup chain, so the
	/// step that finishes last starts animEndGameContinued and clears the flag.
	/// </summary>
	bool shouldContinueGameEndAnimations = false;

	public GameObject PanelMagicPointsTopLeft;
	public UIButton AddGemsButton;
	public UIButton SliderButton;
	public UISlider SliderMagicPoints;
	public UILabel txtMagicPoints;
	public UILabel txtCurrentLevel;
	public UILabel txtMagicPointsStatistics;
	public UILabel txtCurrentLevelStatistics;
	public UISlider SliderMagicPointsStatistics;

	public GameObject popupLevelUp;
	public GameObject groupLevelUpContent;
	public GameObject txtNewLevel;
	public GameObject blackLevelUp;
	public ParticleSystem popupLevelUpFX1;
	public ParticleSystem popupLevelUpFX2;
	public ParticleSystem popupLevelUpFX3;
	public ParticleSystem popupLevelUpFX4;
	public GameObject levelupIconLeft;
	public UILabel levelupIconLeftMultiplier;
	public GameObject levelupIconCenter;
	public UILabel levelupIconCenterTxt;
	public GameObject levelupIconRight;
	public UISprite levelupIconRightBg;
	public GameObject levelupIconRightGfx;
	public UISprite levelupIconRightGfxItem;
	public GameObject levelupIconRightTxt;

	public bool getPopupLevelUpOpen(){
		return popupLevelUpOpen;
	}

	private void Awake(){

		// shopItemManager and Missions are dereferenced without a check, so both must be assigned.
		// GameArea and BoostItemManager may be left empty here, but the level-up and animation
		// code later uses their components.
		_scriptShopItemManager = shopItemManager.GetComponent<ShopItemManager>();
		_scriptMissionManager = Missions.GetComponent<MissionManager>();

		if(GameArea != null){
			_scriptAnimationsSinglePlayer = GameArea.GetComponent<AnimationsSinglePlayer>();
		}

		if(BoostItemManager != null){
			_scriptBoostItemHandler = BoostItemManager.GetComponent<BoostItemHandler>();
		}

		// Loading in Awake puts the saved values in place before Start builds the progress bar.
		initValues();
	}

	// Use this for initialization
	void Start () {
		initProgressBar();
	}

	public void initValues(){	
		// Missing keys fall back to level 1, multiplier 1 and zero points, the state of a fresh
		// player.
		generalMultiplier = ES2.Exists("generalMultiplier") ? ES2.Load<int>("generalMultiplier") : 1;
		generalLevel	  = ES2.Exists("generalLevel") ? ES2.Load<int>("generalLevel") : 1;
		totalPoints 	  = ES2.Exists("stats1PM2Total") ? ES2.Load<ulong>("stats1PM2Total") : 0;
	}

	/// <summary>
	/// LEVEL_LIMITS is indexed by level number, and each entry is the total points at which that
	/// level begins, so a level's span is limit[level+1] - limit[level].
	/// </summary>
	ulong getLevelLimit(int level){
		return GlobalVars.LEVEL_LIMITS[level];
	}

	/// <summary>
	/// Shows the points collected inside the current level and the fraction of the span. For
	/// example, with limits 1000 and 2500 and 1600 total points, it shows 600 and a slider value of
	/// 0.4.
	/// </summary>
	public void initProgressBar(){
		if(this.generalLevel < GlobalVars.MAX_LEVEL){
			
			ulong previousLevelBorder = getLevelLimit(this.generalLevel);
			ulong nextLevelBorder     = getLevelLimit(this.generalLevel + 1);
			ulong pointsNeededToLevelUp = nextLevelBorder - previousLevelBorder;
			ulong pointsCollected = totalPoints - previousLevelBorder;

			if(pointsCollected > 0){
				// The "#,#" format prints nothing for zero, which is why zero gets its own literal
				// "0" branch.
				txtMagicPoints.text = pointsCollected.ToString("#,#");
			}else{
				txtMagicPoints.text = "0";
			}
			txtCurrentLevel.text = this.generalLevel.ToString();
			
			// Rounded to three decimals, the same rounding the counter animation uses.
			SliderMagicPoints.sliderValue = (float)(Math.Round((float)pointsCollected / (float)pointsNeededToLevelUp, 3));
		}else{
			this.showMaxLevel();
		}
	}

	/// <summary>
	/// Same computation as initProgressBar, but for the statistics view, which also shows the span,
	/// e.g. "600 / 1,500".
	/// </summary>
	public void updateLevelStatistics(){
		if(this.generalLevel < GlobalVars.MAX_LEVEL){
			
			ulong previousLevelBorder = getLevelLimit(this.generalLevel);
			ulong nextLevelBorder     = getLevelLimit(this.generalLevel + 1);
			ulong pointsNeededToLevelUp = nextLevelBorder - previousLevelBorder;
			ulong pointsCollected = totalPoints - previousLevelBorder;

			if(pointsCollected > 0){
				txtMagicPointsStatistics.text = pointsCollected.ToString("#,#") + " / " + pointsNeededToLevelUp.ToString("#,#");
			}else{
				txtMagicPointsStatistics.text = "0 / " + pointsNeededToLevelUp.ToString("#,#");
			}
			txtCurrentLevelStatistics.text = this.generalLevel.ToString();	
			
			SliderMagicPointsStatistics.sliderValue = (float)(Math.Round((float)pointsCollected / (float)pointsNeededToLevelUp, 3));
		}else{
			txtMagicPointsStatistics.text = Localization.Localize("Max level");
			txtCurrentLevelStatistics.text = this.generalLevel.ToString();
			SliderMagicPointsStatistics.sliderValue = (float)1;
		}
	}

	public void showMaxLevel(){
		txtMagicPoints.text = Localization.Localize("Max level");
		txtCurrentLevel.text = this.generalLevel.ToString();
		SliderMagicPoints.sliderValue = 1;
	}

	public void showPointsPanel(){
		ActiveAnimation.Play(PanelMagicPointsTopLeft.animation,"animTopLeftLevels",AnimationOrTween.Direction.Forward,AnimationOrTween.EnableCondition.EnableThenPlay,AnimationOrTween.DisableCondition.DoNotDisable);
	}

	public void hidePointsPanel(){
		ActiveAnimation.Play(PanelMagicPointsTopLeft.animation,"animTopLeftLevels",AnimationOrTween.Direction.Reverse,AnimationOrTween.EnableCondition.DoNothing,AnimationOrTween.DisableCondition.DisableAfterReverse);
	}

	/// <summary>
	/// Adds the points, saves the new total and checks for a level-up. The magic point label and
	/// slider are not touched here; animateMagicPointIncrease shows the change afterwards.
	/// </summary>
	public void addMagicPoints(float amount){
		// Convert.ToUInt64 rounds the float to the nearest whole number and throws
		// OverflowException for a negative amount.
		ulong value = this.totalPoints + System.Convert.ToUInt64(amount);

		ES2.Save(value, "stats1PM2Total");
		this.totalPoints = value;

		// At the max level the points are still saved, but no level is gained.
		if(generalLevel < GlobalVars.MAX_LEVEL){

			ulong previousLevelBorder   = getLevelLimit(generalLevel);
			ulong nextLevelBorder       = getLevelLimit(generalLevel + 1);
			ulong pointsNeededToLevelUp = nextLevelBorder - previousLevelBorder;
			ulong pointsCollected 		= totalPoints - previousLevelBorder;

			// At most one level is gained per call, and the excess goes to levelUpOverflowPoints.
			// For example, with limits 1000 and 2500, a total of 2400 plus 300 gives 1700
			// collected against a span of 1500, so the level rises and 200 overflow points remain.
			if(pointsCollected >= pointsNeededToLevelUp){
				this.levelUpOverflowPoints = pointsCollected - pointsNeededToLevelUp;
				this.playerLeveledUp = true;
				this.generalLevel++;
				this.generalMultiplier++;

				ES2.Save(generalLevel, "generalLevel");
				ES2.Save(generalMultiplier, "generalMultiplier");

				// The gem reward is looked up by the new level, after the increment.
				_scriptShopItemManager.addGems(GlobalVars.LEVELUP_GEM_REWARD[generalLevel], false);

				// Boosts are re-initialised at every level from the unlock level on, but the first
				// panel's buttons change only on reaching exactly that level.
				if(generalLevel >= GlobalVars.BOOSTS_UNLOCKED_LEVEL){
					_scriptBoostItemHandler.initBoosts();

					if(generalLevel == GlobalVars.BOOSTS_UNLOCKED_LEVEL){
						_scriptAnimationsSinglePlayer.setFirstPanelButtons();
					}
				}

				_scriptShopItemManager.setShopItemStatuses();
			}else{
				this.levelUpOverflowPoints = 0;
				this.playerLeveledUp = false;
			}

		}
		
	}

	/// <summary>
	/// Replays a gain of amount points on the top-left slider. It must run after addMagicPoints,
	/// because it reads the playerLeveledUp flag, level and totals that call sets.
	/// continueGameEndAnimations asks for animEndGameContinued to start once the count, or the
	/// popup after a level-up, is done.
	/// </summary>
	public IEnumerator animateMagicPointIncrease(ulong amount, bool doCountdown, bool continueGameEndAnimations){
		// The first check that sees calculationsSkipped consumes it: it resets the flag and ends
		// the coroutine without further animation.
		if(_scriptAnimationsSinglePlayer.calculationsSkipped){
			_scriptAnimationsSinglePlayer.calculationsSkipped = false;
			yield break;
		}
		shouldContinueGameEndAnimations = continueGameEndAnimations;

		// The second condition lets a level-up into the max level still play its count and popup.
		if(generalLevel < GlobalVars.MAX_LEVEL || (playerLeveledUp && generalLevel >= GlobalVars.MAX_LEVEL)){
			
			if(this.playerLeveledUp == true){
				// addMagicPoints has already raised generalLevel, so the level just finished lies
				// between limits generalLevel-1 and generalLevel.
				ulong previousLevelBorder      = getLevelLimit(generalLevel - 1);
				ulong nextLevelBorder          = getLevelLimit(generalLevel);
				ulong pointsNeededToLevelUp    = nextLevelBorder - previousLevelBorder;
				// Subtracting amount gives the points held before the gain; the counter runs from
				// there up to the full span.
				ulong pointsCollected          = totalPoints - amount - previousLevelBorder;

				if(_scriptAnimationsSinglePlayer.calculationsSkipped){
					_scriptAnimationsSinglePlayer.calculationsSkipped = false;
					yield break;
				};

				if(doCountdown == true){
					yield return StartCoroutine(magicpointCounter(pointsCollected, pointsNeededToLevelUp, pointsNeededToLevelUp, this.txtMagicPoints, this.SliderMagicPoints));
				}

				if(_scriptAnimationsSinglePlayer.calculationsSkipped){
					_scriptAnimationsSinglePlayer.calculationsSkipped = false;
					yield break;
				};

				// The popup chain takes over from here; shouldContinueGameEndAnimations is handled
				// when the popup closes.
				this.showPopupLevelUp();
				
			}else{
				ulong previousLevelBorder      = getLevelLimit(generalLevel);
				ulong nextLevelBorder          = getLevelLimit(generalLevel + 1);
				ulong pointsNeededToLevelUp    = nextLevelBorder - previousLevelBorder;
				ulong pointsCollected          = totalPoints - previousLevelBorder;
				// The count starts at the points held within the level before this gain.
				ulong pointsStart              = pointsCollected - amount;

				if(_scriptAnimationsSinglePlayer.calculationsSkipped){
					_scriptAnimationsSinglePlayer.calculationsSkipped = false;
					yield break;
				};

				if(doCountdown == true){
					yield return StartCoroutine(magicpointCounter(pointsStart, pointsCollected, pointsNeededToLevelUp, this.txtMagicPoints, this.SliderMagicPoints));
				}

				// Without a level-up there is no popup, so the end-game sequence is resumed
				// directly here.
				if(shouldContinueGameEndAnimations == true){
					shouldContinueGameEndAnimations = false;
					
					if(_scriptAnimationsSinglePlayer.calculationsSkipped){
						_scriptAnimationsSinglePlayer.calculationsSkipped = false;
						yield break;
					};
					
					StartCoroutine(_scriptAnimationsSinglePlayer.animEndGameContinued());
				}

			}
		}else{
			// At max level without a level-up nothing is counted; only the end-game sequence is
			// resumed.
			if(shouldContinueGameEndAnimations == true){
				shouldContinueGameEndAnimations = false;
				
				if(_scriptAnimationsSinglePlayer.calculationsSkipped){
					_scriptAnimationsSinglePlayer.calculationsSkipped = false;
					yield break;
				};
				
				StartCoroutine(_scriptAnimationsSinglePlayer.animEndGameContinued());
			}
		}
	}

	/// <summary>
	/// Moves the label and slider from startValue to limitValue by one step per frame, in either
	/// direction. The slider shows value / nextLevelLimit.
	/// </summary>
	private IEnumerator magicpointCounter(ulong startValue, ulong limitValue, ulong nextLevelLimit, UILabel targetLabel, UISlider targetSlider){
		ulong difference = 0;

		if(limitValue > startValue){
			difference = limitValue-startValue;
		}else{
			difference = startValue-limitValue;
		}

		// The step grows with the distance so large gains finish in few frames: 5 up to a distance
		// of 100, 25 from 101 to 999, then 100, 500 and 5000. For example, counting from 0 to 450
		// uses step 25 and shows 19 values, ending exactly at 450.
		ulong step = 5;

		if(difference > 100 && difference < 1000){
			step = 25;
		}else if(difference >= 1000 && difference < 10000){
			step = 100;
		}else if(difference >= 10000 && difference < 100000){
			step = 500;
		}else if(difference >= 100000){
			step = 5000;
		}

		ulong i = 0;
		ulong tmp = 0;

		if(_scriptAnimationsSinglePlayer.calculationsSkipped){
			_scriptAnimationsSinglePlayer.calculationsSkipped = false;
			yield break;
		};

		if(limitValue > startValue){
			for(i = startValue; i <= limitValue; i+=step){
				tmp = i;
				targetLabel.text = i.ToString("#,#");
				targetSlider.sliderValue = (float)(Math.Round((float)i / (float)nextLevelLimit, 3));

				// Only the rising count plays the counting sound.
				AudioController.Play("point-count");

				if(_scriptAnimationsSinglePlayer.calculationsSkipped){
					_scriptAnimationsSinglePlayer.calculationsSkipped = false;
					yield break;
				};

				yield return null;
			}
		}else{
			for(i = startValue; i >= limitValue; i-=step){
				tmp = i;
				targetLabel.text = i.ToString("#,#");
				targetSlider.sliderValue = (float)(Math.Round((float)i / (float)nextLevelLimit, 3));

				if(_scriptAnimationsSinglePlayer.calculationsSkipped){
					_scriptAnimationsSinglePlayer.calculationsSkipped = false;
					yield break;
				};

				yield return null;

				// Stops before the next subtraction would pass limitValue.
				if(i - limitValue < step){
					break;
				}
			}
			
		}

		// The loop can stop short of limitValue: counting from 0 to 1250 steps by 100 and ends on
		// 1200, so the exact target is set here.
		if(tmp != limitValue){
			targetLabel.text = limitValue.ToString("#,#");
			targetSlider.sliderValue = (float)(Math.Round( (float)limitValue / (float)nextLevelLimit, 3));
		}
	}

	/// <summary>
	/// Starts the popup chain: it disables the slider and gem buttons, fills the popup texts for
	/// the new level and starts the background fade.
	/// </summary>
	public void showPopupLevelUp() {
		if(!_scriptAnimationsSinglePlayer.calculationsSkipped){
			SliderButton.isEnabled = false;
			AddGemsButton.isEnabled = false;

			AudioController.Play("fireworks");

			txtNewLevel.GetComponent<UILabel>().text = this.generalLevel.ToString();
			levelupIconLeftMultiplier.text = "x" + this.generalMultiplier.ToString();
			levelupIconCenterTxt.text = GlobalVars.LEVELUP_GEM_REWARD[generalLevel].ToString();
			
			this.levelUpBlackFadeIn();
		}
	}

	public void levelUpBlackFadeIn(){

		if(!_scriptAnimationsSinglePlayer.calculationsSkipped){
			blackLevelUp.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_FULL;
			blackLevelUp.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_80;
			// Names the method run when the fade ends, so the popup opens only after the
			// background has darkened.
			blackLevelUp.GetComponent<TweenColor>().callWhenFinished = "OpenPopUpLevelUp";
			blackLevelUp.GetComponent<TweenColor>().enabled = true;
			blackLevelUp.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKFADE;
			// Reset rewinds the tween so each fade starts again from the from colour.
			blackLevelUp.GetComponent<TweenColor>().Reset();
			blackLevelUp.SetActive(true);
			blackLevelUp.GetComponent<TweenColor>().Play(true);
		}
	}

	public void OpenPopUpLevelUp(){

		if(!_scriptAnimationsSinglePlayer.calculationsSkipped){
			NGUITools.SetActive(popupLevelUp, true);
			this.popupLevelUpOpen = true;
			
			TweenScale scale_icon_left = levelupIconLeft.GetComponent<TweenScale>();
			scale_icon_left.enabled = true;
			scale_icon_left.Reset();
			scale_icon_left.Play(true);
			
			TweenScale scale_icon_center = levelupIconCenter.GetComponent<TweenScale>();
			scale_icon_center.enabled = true;
			scale_icon_center.Reset();
			scale_icon_center.Play(true);
			
			string levelupNewItem = GlobalVars.LEVELUP_NEW_ITEM[generalLevel];
			// An entry equal to string.Empty hides the right icon's graphic and text and disables
			// its scale tween; otherwise the sprite is set and the icon scales in.
			if(levelupNewItem != string.Empty){
				levelupIconRightGfxItem.spriteName = levelupNewItem;
				NGUITools.SetActive(levelupIconRightGfx, true);
				levelupIconRightGfxItem.MakePixelPerfect();
				
				//txt
				NGUITools.SetActive(levelupIconRightTxt, true);
				
				//scale anim
				TweenScale scale_icon_right = levelupIconRight.GetComponent<TweenScale>();
				scale_icon_right.enabled = true;
				scale_icon_right.Reset();
				scale_icon_right.Play(true);
			}else{
				NGUITools.SetActive(levelupIconRightGfx, false);
				NGUITools.SetActive(levelupIconRightTxt, false);
				
				//scale anim
				TweenScale scale_icon_right = levelupIconRight.GetComponent<TweenScale>();
				scale_icon_right.enabled = false;
			}
			
			//animate panel
			ActiveAnimation.Play(popupLevelUp.animation,"animPopup",AnimationOrTween.Direction.Forward,AnimationOrTween.EnableCondition.EnableThenPlay,AnimationOrTween.DisableCondition.DoNotDisable);
			
			//fx
			StartCoroutine("animLevelUpFX");
		}
		
	}

	/// <summary>
	/// Starts the four particle effects one after another once the popup opens, in the order 1, 3,
	/// 4, 2, and checks for a skip between them.
	/// </summary>
	IEnumerator animLevelUpFX(){
		if(_scriptAnimationsSinglePlayer.calculationsSkipped){
			_scriptAnimationsSinglePlayer.calculationsSkipped = false;
			yield break;
		}
		
		yield return new WaitForSeconds(0.75f);
		NGUITools.SetActive(this.popupLevelUpFX1.gameObject, true);
		this.popupLevelUpFX1.Play();
		
		if(_scriptAnimationsSinglePlayer.calculationsSkipped){
			_scriptAnimationsSinglePlayer.calculationsSkipped = false;
			yield break;
		}

		yield return new WaitForSeconds(0.05f);
		NGUITools.SetActive(this.popupLevelUpFX3.gameObject, true);
		this.popupLevelUpFX3.Play();

		if(_scriptAnimationsSinglePlayer.calculationsSkipped){
			_scriptAnimationsSinglePlayer.calculationsSkipped = false;
			yield break;
		}

		yield return new WaitForSeconds(0.1f);
		NGUITools.SetActive(this.popupLevelUpFX4.gameObject, true);
		this.popupLevelUpFX4.Play();

		if(_scriptAnimationsSinglePlayer.calculationsSkipped){
			_scriptAnimationsSinglePlayer.calculationsSkipped = false;
			yield break;
		}

		yield return new WaitForSeconds(0.15f);
		NGUITools.SetActive(this.popupLevelUpFX2.gameObject, true);
		this.popupLevelUpFX2.Play();
	}

	/// <summary>
	/// Resets the top-left panel to the start of the new level, then reverses the popup animation
	/// and fades the background out. The fade-out ends in ClosePopUpLevelUp.
	/// </summary>
	public void levelupCloseClicked() {
		//update things here
		if(this.generalLevel < GlobalVars.MAX_LEVEL){
			this.txtCurrentLevel.text = this.generalLevel.ToString();
			this.txtMagicPoints.text = "0";
			this.SliderMagicPoints.sliderValue = 0;
		}else{
			this.showMaxLevel();
		}

		ActiveAnimation.Play(popupLevelUp.animation,"animPopup",AnimationOrTween.Direction.Reverse,AnimationOrTween.EnableCondition.DoNothing,AnimationOrTween.DisableCondition.DisableAfterReverse);

		//level up black fade out	
		this.levelUpBlackFadeOut();
	}

	public void levelUpBlackFadeOut(){
		
		blackLevelUp.GetComponent<TweenColor>().from = GlobalVars.COLOR_TRANSPARENT_80;
		blackLevelUp.GetComponent<TweenColor>().to = GlobalVars.COLOR_TRANSPARENT_FULL;
		blackLevelUp.GetComponent<TweenColor>().callWhenFinished = "ClosePopUpLevelUp";
		blackLevelUp.GetComponent<TweenColor>().enabled = true;
		blackLevelUp.GetComponent<TweenColor>().duration = GlobalVars.UI_TIME_BLACKFADE;
		blackLevelUp.GetComponent<TweenColor>().Reset();
		blackLevelUp.SetActive(true);
		blackLevelUp.GetComponent<TweenColor>().Play(true);
	}

	/// <summary>
	/// Runs when the fade-out finishes. The branches are tried in order, and only the first one
	/// that applies runs.
	/// </summary>
	public void ClosePopUpLevelUp(){
		blackLevelUp.SetActive(false);

		// Overflow points take precedence: continueGameEndAnimations counts them and then makes
		// the remaining branch choice itself.
		if(this.levelUpOverflowPoints > 0){
			//update the magic points labels/levels/progress
			StartCoroutine("continueGameEndAnimations");

		}else if(shouldContinueGameEndAnimations == true){
			shouldContinueGameEndAnimations = false;
			
			this.SliderButton.isEnabled = true;
			this.AddGemsButton.isEnabled = true;
			
			StartCoroutine(_scriptAnimationsSinglePlayer.animEndGameContinued());
		}else if(_scriptMissionManager.MissionWindowIsOpen == true){
			StartCoroutine(_scriptMissionManager.LoadNewMissions());
		}else{
			this.SliderButton.isEnabled = true;
			this.AddGemsButton.isEnabled = true;
			_scriptMissionManager.loadActiveMissions(true);
		}

		// Both flags are cleared whichever branch ran.
		this.playerLeveledUp = false;
		this.popupLevelUpOpen = false;
	}

	/// <summary>
	/// After a short pause, counts the overflow points up from zero on a reset slider, then makes
	/// the same branch choice as ClosePopUpLevelUp. At max level the count is skipped.
	/// </summary>
	IEnumerator continueGameEndAnimations(){

		if(this.generalLevel < GlobalVars.MAX_LEVEL){
			ulong startMagicPoints = 0;
			ulong endMagicPoints = this.levelUpOverflowPoints;

			// Zeroed before the wait; the local copy keeps the amount for the counter.
			this.levelUpOverflowPoints = 0;

			this.SliderMagicPoints.sliderValue = 0;
			
			yield return new WaitForSeconds(0.5f);

			// The slider denominator is the new level's span, as in initProgressBar.
			yield return StartCoroutine(magicpointCounter(startMagicPoints, endMagicPoints, getLevelLimit(this.generalLevel + 1) - getLevelLimit(this.generalLevel), this.txtMagicPoints, this.SliderMagicPoints));
		}

		if(shouldContinueGameEndAnimations == true){
			shouldContinueGameEndAnimations = false;
			
			this.SliderButton.isEnabled = true;
			this.AddGemsButton.isEnabled = true;
			
			StartCoroutine(_scriptAnimationsSinglePlayer.animEndGameContinued());
		}else if(_scriptMissionManager.MissionWindowIsOpen == true){
			StartCoroutine(_scriptMissionManager.LoadNewMissions());
		}else{
			this.SliderButton.isEnabled = true;
			this.AddGemsButton.isEnabled = true;
			_scriptMissionManager.loadActiveMissions(true);
		}
	}
}
