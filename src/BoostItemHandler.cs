using UnityEngine;
using System.Linq;

// handles the boost item logic
public class BoostItemHandler : MonoBehaviour 
{
	// gamearea
	public GameObject GameArea;

	// in-game boosts group
	public GameObject GroupBoosts;

	// tutorial script
	private Tutorial _scriptTutorial;

	// boost item manager script
	private BoostItemManager _scriptBoostItemManager;

	// level script
	public GameObject Level;

	// level script
	private LevelManager _scriptLevelManager;

	// stores the active boost ids
	public int selectedBoost1 = -1;
	public int selectedBoost2 = -1;
	public int selectedBoost3 = -1;
	
	// big boost slot objects
	public GameObject bigBoost1;
	public GameObject bigBoost2;
	public GameObject bigBoost3;

	// boosts used
	public bool boost1Used = false;
	public bool boost2Used = false;
	public bool boost3Used = false;
	
	// boost description object
	public GameObject boostDescription;
	
	// the boost price
	public int boostPrice = 0;

	// label showing the boost price
	public GameObject labelPrice;

	/////// HELPER FUNCTIONS ///////

	/**
	* Sets some variables as soon as the script is awake.
	*/
	void Awake()
	{
		// These are resolved in Awake so that Start and the public methods can use them; GameArea
		// and Level must be assigned in the inspector.
		_scriptTutorial = GameArea.GetComponent<Tutorial>(); // set the tutorial script
		_scriptBoostItemManager = GetComponent<BoostItemManager>(); // set boost item manager script
		_scriptLevelManager = Level.GetComponent<LevelManager>(); // set level script
	}

	/**
	* Initializes the boosts if the general level is high enough.
	*/
	private void Start()
	{
		// only init boosts if general level is high enough
		if (_scriptLevelManager.generalLevel >= GlobalVars.BOOSTS_UNLOCKED_LEVEL) {
			// Below the unlock level the boost buttons keep whatever state the scene gave them.
			initBoosts();
		}
	}

	/**
	* Unlocks boosts in boost slots depending on general level
	* Also sets appr. boost names visible.
	*/
	public void initBoosts()
	{
		// loop through boost items
		for (int i = 0; i < _scriptBoostItemManager.boostItems.Count; i++) {

			// Boost ids are 1-based while boostItems is 0-based; ids also name the buttons and the
			// "amulet" sprites.
			int boostId = i + 1;

			// if level is enough, unlock boost, else show level
			if (_scriptLevelManager.generalLevel >= _scriptBoostItemManager.boostItems[i].level) {
				// For an unlocked boost, the label shows the price after the "[*]" prefix, and the
				// collider is enabled so NGUI delivers clicks.
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/labelPrice").GetComponent<UILabel>().text = "[*]" + _scriptBoostItemManager.boostItems[i].price;
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/icon").GetComponent<UISprite>().spriteName = "amulet" + boostId;
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/bg").GetComponent<UISprite>().spriteName = "bg-boost";
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId).GetComponent<BoxCollider>().enabled = true;
			} else {
				// For a locked boost, the label shows the required level after "[%]", and the
				// collider is off so the amulet cannot be toggled.
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/labelPrice").GetComponent<UILabel>().text = "[%]" + _scriptBoostItemManager.boostItems[i].level;
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/icon").GetComponent<UISprite>().spriteName = "boostLocked";
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/bg").GetComponent<UISprite>().spriteName = "bg-boost-empty";
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId).GetComponent<BoxCollider>().enabled = false;
			}
		}
	}
	
	/**
	* Deactivate boosts and still show icons.
	*/
	public void deactivateActiveBoosts()
	{
		// visuals
		if (selectedBoost1 != -1) {
			// Only occupied big slots are switched off; empty slots already have their colliders
			// disabled.
			bigBoost1.GetComponent<UIButton>().isEnabled = false;
		}
		
		if (selectedBoost2 != -1) {
			bigBoost2.GetComponent<UIButton>().isEnabled = false;
		}
		
		if (selectedBoost3 != -1) {
			bigBoost3.GetComponent<UIButton>().isEnabled = false;
		}
		
		// also disable normal boost buttons
		for (int i = 0; i < _scriptBoostItemManager.boostItems.Count; i++) {
			
			int boostId = i+1;
			
			// Only unlocked buttons are touched, so locked buttons keep their disabled collider
			// here and in reactivateActiveBoosts.
			if (_scriptLevelManager.generalLevel >= _scriptBoostItemManager.boostItems[i].level) {
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId).GetComponent<BoxCollider>().enabled = false;
			}
		}
	}
	
	/**
	* Reactivate boosts.
	*/
	public void reactivateActiveBoosts()
	{
		// visuals
		if (selectedBoost1 != -1) {
			bigBoost1.GetComponent<UIButton>().isEnabled = true;
		}
		
		if (selectedBoost2 != -1) {
			bigBoost2.GetComponent<UIButton>().isEnabled = true;
		}
		
		if (selectedBoost3 != -1) {
			bigBoost3.GetComponent<UIButton>().isEnabled = true;
		}
		
		// also reactive normal boost buttons
		for (int i = 0; i < _scriptBoostItemManager.boostItems.Count; i++) {
			
			int boostId = i+1;
			
			// This mirrors deactivateActiveBoosts, so locked boosts stay unclickable.
			if (_scriptLevelManager.generalLevel >= _scriptBoostItemManager.boostItems[i].level) {
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId).GetComponent<BoxCollider>().enabled = true;
			}
		}
	}
	
	/**
	* Checks if passed boost is active.
	* Returns slot number starting from 1.
	* Returns 0 if not active.
	*/
	public int isBoostActive(int boost)
	{
		// Slots are checked in order 1 to 3, and the first unused slot holding the boost wins. The
		// result is 0 when the boost is in no slot or every slot holding it is used.
		if (selectedBoost1 == boost && !boost1Used) {
			return 1;
		}
		
		if (selectedBoost2 == boost && !boost2Used) {
			return 2;
		}
		
		if (selectedBoost3 == boost && !boost3Used) {
			return 3;
		}
		
		return 0;
	}
	
	/**
	* Follows up, when a boost is used.
	*/
	public void useBoost(int boostIndex)
	{
		// Any index outside 1 to 3 changes nothing.
		if (boostIndex == 1) {
			boost1Used = true;
		} else if (boostIndex == 2) {
			boost2Used = true;
		} else if (boostIndex == 3) {
			boost3Used = true;
		}
	}
	
	/**
	* Marks ingame start boosts as used
	*/
	public void deactivateStartBoostIcons()
	{
		// shuffle
		if (selectedBoost1 == 1 || selectedBoost2 == 1 || selectedBoost3 == 1) {
			
			// Only the first slot that holds boost id 1 is marked as used.
			if (selectedBoost1 == 1) {
				boost1Used = true;
			} else if (selectedBoost2 == 1) {
				boost2Used = true;
			} else if (selectedBoost3 == 1) {
				boost3Used = true;
			}
		}
		
		// stop
		if (selectedBoost1 == 2 || selectedBoost2 == 2 || selectedBoost3 == 2) {
			
			if (selectedBoost1 == 2) {
				boost1Used = true;
			} else if (selectedBoost2 == 2) {
				boost2Used = true;
			} else if (selectedBoost3 == 2) {
				boost3Used = true;
			}
		}
		
		// three
		if (selectedBoost1 == 3 || selectedBoost2 == 3 || selectedBoost3 == 3) {
			
			if (selectedBoost1 == 3) {
				boost1Used = true;
			} else if (selectedBoost2 == 3) {
				boost2Used = true;
			} else if (selectedBoost3 == 3) {
				boost3Used = true;
			}
		}
		
		// miss
		if (selectedBoost1 == 5 || selectedBoost2 == 5 || selectedBoost3 == 5) {
			if (selectedBoost1 == 1) {
				boost1Used = true;
			} else if (selectedBoost2 == 1) {
				boost2Used = true;
			} else if (selectedBoost3 == 1) {
				boost3Used = true;
			}
		}

	}
	
	/**
	* Disables slot icon of a boost
	*/
	public void disableIngameIcon(GameObject slot)
	{
		slot.transform.Find("bg").GetComponent<UISprite>().spriteName = "boostEmpty";
	}
	
	/**
	* Shows boost descriptions, slots, etc.
	*/
	public void showBoostPanelContents()
	{
		// change visuals
		boostDescription.GetComponent<UILabel>().text = Localization.Localize("Select Magic Amulets");
		
		
		// big slot 1
		if (selectedBoost1 != -1) {
			bigBoost1.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost";
			bigBoost1.transform.Find("group/icon").GetComponent<UISprite>().spriteName = "amulet" + selectedBoost1;
			
			// The group holds the icon. It is shown and clickable only when the slot has a boost.
			NGUITools.SetActive(bigBoost1.transform.Find("group").gameObject, true);
			bigBoost1.GetComponent<BoxCollider>().enabled = true;
		} else {
			bigBoost1.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost-empty";

			NGUITools.SetActive(bigBoost1.transform.Find("group").gameObject, false);
			bigBoost1.GetComponent<BoxCollider>().enabled = false;
		}
		
		// big slot 2
		if (selectedBoost2 != -1) {
			bigBoost2.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost";
			bigBoost2.transform.Find("group/icon").GetComponent<UISprite>().spriteName = "amulet" + selectedBoost2;
			
			NGUITools.SetActive(bigBoost2.transform.Find("group").gameObject, true);
			bigBoost2.GetComponent<BoxCollider>().enabled = true;
		} else {
			bigBoost2.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost-empty";
			
			NGUITools.SetActive(bigBoost2.transform.Find("group").gameObject, false);
			bigBoost2.GetComponent<BoxCollider>().enabled = false;
		}
		
		// big slot 3
		if (selectedBoost3 != -1) {
			bigBoost3.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost";
			bigBoost3.transform.Find("group/icon").GetComponent<UISprite>().spriteName = "amulet" + selectedBoost3;
			
			NGUITools.SetActive(bigBoost3.transform.Find("group").gameObject, true);
			bigBoost3.GetComponent<BoxCollider>().enabled = true;
		} else {
			bigBoost3.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost-empty";
			
			NGUITools.SetActive(bigBoost3.transform.Find("group").gameObject, false);
			bigBoost3.GetComponent<BoxCollider>().enabled = false;
		}
		
		// change boost button
		for (int i = 0; i < _scriptBoostItemManager.boostItems.Count; i++) {
			
			int boostId = i+1;
			
			if (_scriptLevelManager.generalLevel >= _scriptBoostItemManager.boostItems[i].level) {
				// A selected amulet gets the empty background so its button reads as taken, while
				// keeping its icon.
				if (selectedBoost1 == boostId || selectedBoost2 == boostId || selectedBoost3 == boostId) {
					GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/bg").GetComponent<UISprite>().spriteName = "bg-boost-empty";
				} else {
					GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/bg").GetComponent<UISprite>().spriteName = "bg-boost";
				}
				
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/icon").GetComponent<UISprite>().spriteName = "amulet" + boostId;
			} else {
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/bg").GetComponent<UISprite>().spriteName = "bg-boost-empty";
				GroupBoosts.transform.Find("boosts/btnBoost" + boostId + "/icon").GetComponent<UISprite>().spriteName = "boostLocked";
			}

		}
	}


	/**
	* Toggle a boost
	*/
	private void boostToggle(int boost)
	{
		AudioController.Play("button_click");

		int slot = -1;
		GameObject bigBoostSlot = null;

		// if boost already active
		if (selectedBoost1 == boost || selectedBoost2 == boost || selectedBoost3 == boost) {
			// deactivate it
			deactivateBoost(boost);
		} else {
			// set boost id to global var
			if (selectedBoost1 == -1) {
				selectedBoost1 = boost;
				slot = selectedBoost1;
				bigBoostSlot = bigBoost1;
			} else if (selectedBoost2 == -1) {
				selectedBoost2 = boost;
				slot = selectedBoost2;
				bigBoostSlot = bigBoost2;
			} else if (selectedBoost3 == -1) {
				selectedBoost3 = boost;
				slot = selectedBoost3;
				bigBoostSlot = bigBoost3; 
			}

			// if a valid boost was chosen
			if (slot != -1 && bigBoostSlot != null) {
				// The price is a running total. For example, boosts 1 and 3 give 1000 + 1400 =
				// 2400. boost-1 maps the id to its list index.
				boostPrice += _scriptBoostItemManager.boostItems[boost-1].price;
				labelPrice.GetComponent<UILabel>().text = boostPrice.ToString();
				
				bigBoostSlot.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost";
				bigBoostSlot.transform.Find("group/icon").GetComponent<UISprite>().spriteName = "amulet" + boost;
				
				NGUITools.SetActive(bigBoostSlot.transform.Find("group").gameObject, true);
				bigBoostSlot.GetComponent<BoxCollider>().enabled = true;
				
				GroupBoosts.transform.Find("boosts/btnBoost" + boost + "/bg").GetComponent<UISprite>().spriteName = "bg-boost-empty";
				
				boostDescription.GetComponent<UILabel>().text = Localization.Localize("amulet" + boost);	
			}
		}	

	}

	/**
	* Deactivate boost again.
	*/
	private void deactivateBoost(int boost)
	{
		// audio
		AudioController.Play("button_click");

		GameObject bigBoostSlot = null;

		// Only the first slot holding this boost is cleared.
		if (selectedBoost1 == boost) {
			selectedBoost1 = -1;
			bigBoostSlot = bigBoost1;
		} else if (selectedBoost2 == boost) {
			selectedBoost2 = -1;
			bigBoostSlot = bigBoost2;
		} else if (selectedBoost3 == boost) {
			selectedBoost3 = -1;
			bigBoostSlot = bigBoost3;
		}

		// This subtracts the same price that was added on selection, so selecting and then
		// deselecting a boost restores the earlier total.
		boostPrice -= _scriptBoostItemManager.boostItems[boost-1].price;
		labelPrice.GetComponent<UILabel>().text = boostPrice.ToString();
		
		bigBoostSlot.transform.Find("bg").GetComponent<UISprite>().spriteName = "bg-bigboost-empty";
		NGUITools.SetActive(bigBoostSlot.transform.Find("group").gameObject, false);
		bigBoostSlot.GetComponent<BoxCollider>().enabled = false;
		
		GroupBoosts.transform.Find("boosts/btnBoost" + boost + "/bg").GetComponent<UISprite>().spriteName = "bg-boost";
		
		// The description resets to the generic prompt, whichever amulet was shown before.
		boostDescription.GetComponent<UILabel>().text = Localization.Localize("Select Magic Amulets");
	}
	
	/////// BOOST SELECTION AND ACTIVATION ///////
	
	/******* MAIN TOGGLE FUNCTIONS *******/

	/**
	* Select/deselect boost 1
	*/
	private void toggleBoost1()
	{
		boostToggle(1);

		// tutorial: choose boost 2
		if (_scriptTutorial.tutorial3Complete == 0) {
			// While tutorial 3 is incomplete, every toggle of amulet 1 shows the next hint,
			// including a toggle that deselects it.
			_scriptTutorial.showTutorialMessage(72);
		}
	}
	
	/**
	* Select/deselect boost 2
	*/
	private void toggleBoost2()
	{
		boostToggle(2);
		
		// tutorial: start button offering
		if (_scriptTutorial.tutorial3Complete == 0) {
			// Same rule for amulet 2; this hint points toward the start button.
			_scriptTutorial.showTutorialMessage(73);
		}
	}
	
	/**
	* Select/deselect boost 3
	*/
	private void toggleBoost3()
	{
		boostToggle(3);
	}

	/**
	* Select/deselect boost 4
	*/
	private void toggleBoost4()
	{
		boostToggle(4);
	}
	
	/**
	* Select/deselect boost 5
	*/
	private void toggleBoost5()
	{
		boostToggle(5);
	}
	
	/**
	* Select/deselect boost 6
	*/
	private void toggleBoost6()
	{
		boostToggle(6);
	}
	
	/**
	* Select/deselect boost 7
	*/
	private void toggleBoost7()
	{
		boostToggle(7);
	}
	
	/**
	* Select/deselect boost 8
	*/
	private void toggleBoost8()
	{
		boostToggle(8);
	}

	/******* DEACTIVATION FUNCTIONS *******/

	/**
	* Deselect boost 1
	*/
	private void deactivateBoost1()
	{
		// This passes the boost id held in slot 1, not the slot number.
		deactivateBoost(selectedBoost1);
	}
	
	/**
	* Deselect boost 2
	*/
	private void deactivateBoost2()
	{
		deactivateBoost(selectedBoost2);
	}
	
	/**
	* Deselect boost 3
	*/
	private void deactivateBoost3()
	{
		deactivateBoost(selectedBoost3);
	}
}
