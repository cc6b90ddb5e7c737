using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// general buttons: shop buttons, mission buttons, social buttons
public class btnGeneral : MonoBehaviour
{
	// 1 purchase, 2 shop purchase, 3 magic trick, 5 friend request, 6 brag, 7 facebook settings, 8 twitter settings, 9 facebook levelup, 10 swoosh, 11 twitter levelup
	public int type;

	// facebook user cill receive friend request oder brag message
	public string facebookUserId = string.Empty;

	// item id corresponding to the database
	public int itemId = -1;
	
	// the magic trick id
	public int magictrickId;

	// the price of the magic trick
	public int magictrickPrice;

	// the index of the magic trick
	public int magictrickIndex = -1;

	// shop list id
	public int shopList = -1;

	// the item class object
	public ShopItem thisItem;

	// for xml parsing
	public String shopListParentTile;

	// mission target (if magic tricks buttons)
	public UILabel MissionTxtTarget;

	// the mission number (if magic tricks buttons)
	public GameObject MissionNumber;

	// the click object (for the settings sliding checks)
	public GameObject clickTarget = null;

	// checkmark for when it was clicked
	public GameObject buttonCheckmark;
	
	// label for when it wasn't clicked
	public GameObject buttonLabel;

	// UI Button
	private UIButton _scriptUIButton;

	// self-pointing to this script
	private btnGeneral _scriptBtnGeneral;

	// ShopItemManager
	private GameObject ShopItemManagerGO;
	private ShopItemManager _scriptShopItemManager;


	// AnimationsSinglePlayer
	private GameObject GameAreaGO;
	private AnimationsSinglePlayer _scriptAnimationsSinglePlayer;


	/**
	* Sets the script references.
	*/
	void Awake()
	{
		// ShopItemManager script reference 
		if ((ShopItemManagerGO = GameObject.Find("ShopItemManager"))) {
			// When no "ShopItemManager" object exists in the scene, the reference stays null;
			// purchase and mission types use it.
			_scriptShopItemManager = ShopItemManagerGO.GetComponent<ShopItemManager>(); 
		}		

		// AnimationsSinglePlayer script reference 
		if ((GameAreaGO = GameObject.Find("GameArea"))) {
			// Likewise, when no "GameArea" object exists, the reference stays null; the social
			// button types use it.
			_scriptAnimationsSinglePlayer = GameAreaGO.GetComponent<AnimationsSinglePlayer>();
		}

		_scriptUIButton = GetComponent<UIButton>();
		// This component is handed to the social callbacks as the button that was clicked.
		_scriptBtnGeneral = GetComponent<btnGeneral>();
	}

	/**
	* Activates the button.
	*/
	public void activate()
	{
		// set sprite
		transform.Find("background-group/background-button").GetComponent<UISprite>().spriteName = "button-small-active";

		// hide checkmark
		transform.Find("background-group/checkmark").GetComponent<UISprite>().color = GlobalVars.COLOR_TRANSPARENT_FULL;

		// enable button
		_scriptUIButton.isEnabled = true;
	}

	/**
	* Shows the mission button.
	*/
	public void activateMission()
	{
		// The mission number is shown along with the button itself.
		MissionNumber.SetActive(true);		
		gameObject.SetActive(true);
	}

	/**
	* Locks the button and shows the required level.
	*/
	public void lockButton(int level)
	{
		// disable button
		_scriptUIButton.isEnabled = false;

		// set sprite
		transform.Find("background-group/background-button").GetComponent<UISprite>().spriteName = "button-small-disabled";
		
		// hide checkmark
		transform.Find("background-group/checkmark").GetComponent<UISprite>().color = GlobalVars.COLOR_TRANSPARENT_FULL;
		
		// show level/lock object
		NGUITools.SetActive(transform.Find("locked").gameObject, true);

		// change level number
		transform.Find("locked/level/txt-level").GetComponent<UILabel>().text = level.ToString();

		// hide gems
		NGUITools.SetActive(transform.Find("price-with-gems").gameObject, false);
		
		// hide text
		NGUITools.SetActive(transform.Find("price-no-gems").gameObject, false);
	}

	/**
	* Unlocks the button.
	*/
	public void unlockButton()
	{
		// enable button
		_scriptUIButton.isEnabled = true;
		
		// set sprite
		transform.Find("background-group/background-button").GetComponent<UISprite>().spriteName = "button-small-active";
		
		// hide checkmark
		transform.Find("background-group/checkmark").GetComponent<UISprite>().color = GlobalVars.COLOR_TRANSPARENT_FULL;
		
		// show gems
		NGUITools.SetActive(transform.Find("price-with-gems").gameObject, true);

		// hide level/lock object
		NGUITools.SetActive(transform.Find("locked").gameObject, false);
		
		// hide text
		NGUITools.SetActive(transform.Find("price-no-gems").gameObject, false);
	}

	/**
	* Disables the button and shows the checkmark.
	*/
	public void disable()
	{
		// disable button
		_scriptUIButton.isEnabled = false;
		
		// set sprite
		transform.Find("background-group/background-button").GetComponent<UISprite>().spriteName = "button-small-disabled";

		// show checkmark
		transform.Find("background-group/checkmark").GetComponent<UISprite>().color = GlobalVars.COLOR_FULL;
		
		// hide level/lock object
		NGUITools.SetActive(transform.Find("locked").gameObject, false);
		
		// hide gems
		NGUITools.SetActive(transform.Find("price-with-gems").gameObject, false);
		
		// hide text
		NGUITools.SetActive(transform.Find("price-no-gems").gameObject, false);
	}

	/**
	* Hides the mission button.
	*/
	public void disableMission()
	{
		// The target text is cleared before hiding, so a reused button starts empty.
		MissionTxtTarget.text = string.Empty;
		MissionNumber.SetActive(false);
		gameObject.SetActive(false);
	}
	
	/**
	* Disables the button for a while and shows the checkmark.
	*/
	public void disableAndShowCheckmark()
	{
		// disable button
		_scriptUIButton.isEnabled = false;
			
		// show checkmark
		if ( buttonCheckmark != null) {
			// The checkmark and label are optional; null references are skipped.
			NGUITools.SetActive(buttonCheckmark, true);		
		}
		
		// hide level/lock object
		if (buttonLabel != null ) {
			NGUITools.SetActive(buttonLabel, false);		
		}
			
		// enable after a while
		StartCoroutine("waitAndEnable");
	}
	
	/**
	* Waits and enables the button again.
	*/
	private IEnumerator waitAndEnable()
	{
		// wait a few seconds
		yield return new WaitForSeconds(2.0f);
		
		// enable
		enableAndHideCheckmark();
	}
	
	/**
	* Enables the button and hides the checkmark.
	*/
	public void enableAndHideCheckmark()
	{
		// hide checkmark
		if ( buttonCheckmark != null) {
			NGUITools.SetActive(buttonCheckmark, false);		
		}
		
		// show level/lock object
		if (buttonLabel != null ) {
			NGUITools.SetActive(buttonLabel, true);		
		}
		
		// enable button
		_scriptUIButton.isEnabled = true;			
	}

	/**
	* Handles the click depending on the button type.
	*/
	private void OnClick()	
	{
		// sound effect
		AudioController.Play("button_click");
		
		// Type 10 only plays a swoosh on top of the normal click sound.
		if (type == 10) {
			// Button click sound
			AudioController.Play("swoosh", 1.0f, 0.2f, 0);
		} 
		// Magic trick
		else if (type == 3) {
			// if shop item is bought set to magic trick array boolean
			if (_scriptShopItemManager.buyMission(magictrickIndex, magictrickId, magictrickPrice)) {
				// Button click sound
				AudioController.Play("cash-register");
				
				// The mission button is hidden only when buyMission reports success.
				disableMission();			
			}
		} 
		else if (type == 1 || type == 2) {

			// For type 1 the result is ignored and the button stays active; type 2 disables itself
			// only after a successful buy.
			if (type == 1) { // play button in main menu
				_scriptShopItemManager.buyItem(itemId, gameObject);
			} else {
				if (_scriptShopItemManager.buyItem(itemId, gameObject)) {
					disable(); // shop buttons
				}
			}
		}
		// initiate facebook request
		else if ( type == 5 && facebookUserId != string.Empty) {
			_scriptAnimationsSinglePlayer.inviteFacebookClicked(facebookUserId, _scriptBtnGeneral);	
		}
		// initiate facebook brag
		else if ( type == 6 && facebookUserId != string.Empty) {
			_scriptAnimationsSinglePlayer.bragFacebookClicked(facebookUserId, _scriptBtnGeneral);
		}
		// share facebook screenshot settings
		else if (type == 7 && clickTarget != null) {
			_scriptAnimationsSinglePlayer.shareFacebookClicked(_scriptBtnGeneral);			
		}
		// share twitter screenshot settings
		else if (type == 8 && clickTarget != null) {
			_scriptAnimationsSinglePlayer.shareTwitterClicked(_scriptBtnGeneral);			
		}
		// share facebook screenshot
		else if (type == 9 && clickTarget != null) {
			_scriptAnimationsSinglePlayer.shareFacebookLevelUpClicked(_scriptBtnGeneral);			
		}
		// share twitter screenshot
		else if (type == 11 && clickTarget != null) {
			_scriptAnimationsSinglePlayer.shareTwitterLevelUpClicked(_scriptBtnGeneral);			
		}
	}
}
