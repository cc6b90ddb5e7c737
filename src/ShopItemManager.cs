/*
 * Runs the in-game shop. It keeps the gem balance in ES2 storage, builds two NGUI grids of shop
 * tiles (real-money gem packs from store data and gem-priced magician items from a fixed list) and
 * handles purchases from both grids. A real-money buy goes through syncAndPurchasePhase1, which
 * syncs with the server and calls GoogleIAB.purchaseProduct. It then passes through the billing
 * callbacks and server receipt validation, and gem packs are consumed. syncAndPurchasePhase2 ends
 * the flow by hiding the connecting panel and clearing the makingInAppPurchase and
 * connectingToServer flags. The no-gems popup, the black fade overlay and the animated gem counter
 * serve every buy path; addGems, removeGems and gemCounter coordinate through counterStart,
 * countingGems and newCountStarted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Missions, Level and ServerGameObject must be assigned before Awake runs, because Awake reads
/// their components directly. GameArea may be null, but then the tutorial and single-player
/// animation references stay null.
/// </summary>
public class ShopItemManager : MonoBehaviour
{
		// Cross-reference manager-classes
		public GameObject Missions;
		MissionManager _scriptMissionManager;
		public GameObject Level;
		LevelManager _scriptLevelManager;

		/// <summary>
		/// Only the extra-time flow (_scriptAnimationsSinglePlayer) and the tutorial free-item flow
		/// (_scriptTutorial) use the components read from this object.
		/// </summary>
		public GameObject GameArea;
		Tutorial _scriptTutorial;
		AnimationsSinglePlayer _scriptAnimationsSinglePlayer;

		public GameObject ServerGameObject;
		ServerHandler _scriptServerHandler;

		/// <summary>
		/// Set to true once initiAPItems has built the real-money tiles. initShopItems,
		/// recheckDownloadStatus and OnApplicationPause all check it to avoid building or
		/// downloading again.
		/// </summary>
		private bool iAPAdded = false;
		/// <summary>
		/// Set to true on each recheckDownloadStatus call and cleared when polling stops;
		/// initiAPItems cancels the repeating invoke only while this is set.
		/// </summary>
		private bool iAPCheckingStarted = false;

		/// <summary>
		/// Current gem balance, loaded from the ES2 key "generalGems" by initValues and saved there
		/// by every addGems and removeGems call.
		/// </summary>
		public int generalGems;
		/// <summary>
		/// When true, the fade methods leave PanelBlackAbovePopup alone: fade-in does not activate
		/// it and neither fade toggles its widgetsAreStatic flag.
		/// </summary>
		public bool isMainMenu;

		public GameObject txtGems;
		public GameObject btnAddGems;

		public UIButton btnShopClose1;
		public UIButton btnShopClose2;

		public GameObject popupNoGems;
		public btnGeneral popupNoGemsButtonBuy;
		public UILabel popupNoGemsLabelGemAmount;
		public UILabel popupNoGemsLabelButtonBuy;

		public GameObject popupMessage;

		public GameObject shopDraggablePanel1;
		public GameObject shopGrid1;
		public GameObject shopDraggablePanel2;
		public GameObject shopGrid2;

		/// <summary>
		/// Real-money items, searched by getItem for ids 1 to 100. Awake fills it with default
		/// packs, and initiAPItems replaces it with store data when the store returns any.
		/// </summary>
		public List<ShopItem> shopItems1 = new List<ShopItem> ();
		/// <summary>
		/// Gem-priced items, grouped under title rows. A title row has title greater than 0 and a
		/// magician group; the rows after it belong to that group until the next title row.
		/// </summary>
		public List<ShopItem> shopItems2 = new List<ShopItem> ();
		UIGrid grid1;
		UIGrid grid2;

		public GameObject shopItemPrefab;
		public GameObject shopItemTitlePrefab;
		public GameObject shopItemTitleWithMultiplierPrefab;

		public GameObject txtLoadingShop;

		/// <summary>
		/// Holds the item tiles (not the title tiles) created by initBasicItems, in list order;
		/// setShopItemStatuses and unlockFreeShopItem walk this list.
		/// </summary>
		public List <GameObject> magicianItemGameObjects = new List<GameObject> ();
		public List<UIButton> shopItem1Buybuttons = new List<UIButton>();
		public List<UIButton> shopItem2Buybuttons = new List<UIButton>();

		public GameObject PanelBlackAbovePopup;
		public GameObject popupBlack;

		public bool buyingBoosts;
		public GameObject PanelBuyMoreTime;

		/// <summary>
		/// Set by buyExtraTime. While it is true, opening the no-gems popup hides PanelBuyMoreTime
		/// and the single-player gem widgets, and closing the popup restores them.
		/// </summary>
		public bool buyingExtraTime;
		public int buyLocation;

		/// <summary>
		/// gemCounter reads this once per frame; when it is true, the counter writes the final
		/// value, clears both flags and stops.
		/// </summary>
		private bool newCountStarted;
		/// <summary>
		/// True while gemCounter is running; addGems and removeGems stop the running counter before
		/// starting a new one only when this is set.
		/// </summary>
		private bool countingGems;
		/// <summary>
		/// The value the gem label animates from, set by addGems and removeGems to the balance
		/// before the change.
		/// </summary>
		private int counterStart;

		/// <summary>
		/// Id of the tutorial item that unlockFreeShopItem made free. buyItem gives that id once
		/// without charging gems and then resets this field to 0.
		/// </summary>
		int tutorialFreeItem;

		/// <summary>
		/// Starts at GlobalVars.EXTRA_TIME_START_PRICE and doubles after each successful
		/// buyExtraTime, so with a start price P the third purchase costs 4P.
		/// </summary>
		public int extraTimePrice;
		public bool firstExtraTimeBought;

		public GameObject PanelConnecting;
		public UILocalize labelConnecting;

		/// <summary>
		/// Buy button of the doubler tile, captured by initiAPItems; serverValidateReceipt disables
		/// it after a validated doubler purchase.
		/// </summary>
		private btnGeneral btnBuyGemDoubler;

		/// <summary>
		/// Shop id of the doubler; boughtItemsToString uses it to read the ES2 key "item"+id.
		/// </summary>
		private int idOfGemDoubler = 1;

		/// <summary>
		/// Set to true when a purchase arrives for verification and cleared by
		/// syncAndPurchasePhase2 or by a failed validation; buyItem refuses new real-money buys
		/// while it is set.
		/// </summary>
		private bool connectingToServer = false;
		/// <summary>
		/// Lock that keeps purchases and restores from overlapping; OnApplicationPause also skips
		/// re-downloading store items while it is set.
		/// </summary>
		public bool makingInAppPurchase;

		/// <summary>
		/// Tracks the no-gems popup so the billing error handlers can hide it behind their error
		/// message and messageClosed can show it again.
		/// </summary>
		private bool popupNoGemsOpen = false;

		/// <summary>
		/// Counts recheckDownloadStatus calls against recheckLimit. With a limit of 3 and a count
		/// of 0, the calls at 5 s and 10 s check the download and the call at 15 s resets the count
		/// and cancels.
		/// </summary>
		private int recheckCount;
		private int recheckLimit = 3;

		/// <summary>
		/// Subscribes to the static GoogleIABManager billing events; OnDisable removes the same
		/// four handlers, so the two lists must stay matched.
		/// </summary>
		private void OnEnable(){
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		}

		private void OnDisable(){
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;

			GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;

		}

		/// <summary>
		/// On resume (status false), if no store tiles are built and no purchase is running, this
		/// asks iAPManager to download again and restarts polling with a fresh count.
		/// </summary>
		private void OnApplicationPause(bool status){
			if(!makingInAppPurchase){
				if (!status && !iAPAdded) { 
					iAPManager.Instance.downloadiAPItems ();
					recheckCount = 0;
					InvokeRepeating ("recheckDownloadStatus", 5, 5);
				}
			}
		}

		/// <summary>
		/// Billing reports a finished purchase here before verification, because buyItem turns
		/// auto-verification off. The productId from the purchase JSON is sent to the server with
		/// an amount of 1. Calls with empty purchase data or signature are ignored.
		/// </summary>
		private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature){
			
			if (purchaseData != string.Empty && signature != string.Empty){
				Hashtable hash = NGUIJson2.jsonDecode(purchaseData) as Hashtable;

				if (hash ["productId"].ToString () != string.Empty){
					connectingToServer = true;
					StartCoroutine(serverValidateReceipt(hash ["productId"].ToString(), 1, purchaseData, signature));
				}
			}
			
		}

		/// <summary>
		/// Waits for ServerHandler to validate the receipt. On success the doubler is recorded as
		/// owned and syncAndPurchasePhase2 runs directly; any other product is consumed, and its
		/// gems are granted in consumePurchaseSucceededEvent. On failure the lock flags are cleared
		/// and the connecting panel is hidden.
		/// </summary>
		private IEnumerator serverValidateReceipt(string productID, int amount, string purchaseData, string signature){

			yield return StartCoroutine (_scriptServerHandler.initPurchaseValidation (productID, amount, purchaseData, signature));

			if(_scriptServerHandler.wasReceiptOk()){

				if(productID == "com.mysticmarbles.gemdoubler") {
					int amountPurchases = 0;
					// "pur" counts granted real-money purchases and is incremented once for each
					// doubler or gem pack granted.
					amountPurchases = ES2.Exists("pur") ? ES2.Load<int>("pur") : 0;

					ShopItem curItem = getItemWithiAPId(productID);
					if(curItem != null && productID == "com.mysticmarbles.gemdoubler") {

						btnBuyGemDoubler.disable();
						// The key "item"+id marks ownership and is the format read by
						// boughtItemsToString and setShopItemStatuses. initiAPItems reads "dblr"
						// to disable the doubler button when it rebuilds the tiles.
						ES2.Save(1, "item" + curItem.id);
						ES2.Save(1, "dblr");

						Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
						flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
						flurryParams.Add("Gems", generalGems.ToString());
						flurryParams.Add("Item", productID.ToString());

						Plugin.sendFlurry("IAP_Buy_Doubler", flurryParams);
						ES2.Save(amountPurchases + 1, "pur");

					}

					// Re-syncs with the server and then releases the purchase lock and hides the
					// connecting panel.
					StartCoroutine("syncAndPurchasePhase2");

				} else {
					// The result of consuming arrives through consumePurchaseSucceededEvent or
					// consumePurchaseFailedEvent.
					GoogleIAB.consumeProduct(productID);
				}

			} else {
				//Show validation failed message
				makingInAppPurchase = false;
				connectingToServer = false;
				NGUITools.SetActive(PanelConnecting, false);
			}
		}

		/// <summary>
		/// Sends an analytics event, hides the connecting panel and the no-gems popup and shows a
		/// localized error message. popupNoGemsOpen stays set so messageClosed can reopen the
		/// popup, and makingInAppPurchase stays true until messageClosed runs.
		/// </summary>
		private void purchaseFailedEvent(string error){

			Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", generalGems.ToString());

			Plugin.sendFlurry("IAP_PurchaseFailed", flurryParams);

			NGUITools.SetActive(PanelConnecting, false);
			if(popupNoGemsOpen){
				NGUITools.SetActive(popupNoGems, false);
			}

			popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
			popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorPurchase", "txtErrorPurchase", string.Empty, false, true);

		}

		/// <summary>
		/// Grants the gemAmount of the shopItems1 entry whose Android id matches, using the
		/// animated counter, and counts the purchase. The doubler is excluded because it is never
		/// consumed. syncAndPurchasePhase2 runs whether or not an item matched.
		/// </summary>
		private void consumePurchaseSucceededEvent(GooglePurchase purchase){

			int amountPurchases = 0;
			amountPurchases = ES2.Exists("pur") ? ES2.Load<int>("pur") : 0;

			ShopItem curItem = getItemWithiAPId(purchase.productId);
			if(curItem != null && purchase.productId != "com.mysticmarbles.gemdoubler") {
				addGems(curItem.gemAmount, true);

				Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
				flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
				flurryParams.Add("Gems", generalGems.ToString());
				flurryParams.Add("Item", purchase.productId.ToString());

				Plugin.sendFlurry("IAP_Buy_Gems", flurryParams);
				ES2.Save(amountPurchases + 1, "pur");
			}


			StartCoroutine("syncAndPurchasePhase2");
		}

		/// <summary>
		/// Handles a failed consume the same way as a failed purchase: it sends analytics, hides
		/// the panels and shows the error. No gems are granted.
		/// </summary>
		private void consumePurchaseFailedEvent(string error){
			Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", generalGems.ToString());

			Plugin.sendFlurry("IAP_ConsumeFailed", flurryParams);

			NGUITools.SetActive(PanelConnecting, false);
			if(popupNoGemsOpen){
				NGUITools.SetActive(popupNoGems, false);
			}

			popupMessage.GetComponent<PopupMessage>().setErrorWww(true);
			popupMessage.GetComponent<PopupMessage>().showMessage("titleErrorPurchase", "txtErrorPurchase", string.Empty, false, true);
		}

		/// <summary>
		/// Reopens the no-gems popup if it was open when the error appeared, then releases the
		/// purchase lock.
		/// </summary>
		public void messageClosed(){
			if(popupNoGemsOpen){
				NGUITools.SetActive(popupNoGems, true);
			}
			makingInAppPurchase = false;
		}

		
		
		/// <summary>
		/// Resolves the manager components, sets the starting extra-time price, loads the gem
		/// balance and fills both item lists before Start shows the balance.
		/// </summary>
		void Awake () {
				// Cross-reference manager-classes
				_scriptMissionManager = Missions.GetComponent<MissionManager> ();
				_scriptLevelManager = Level.GetComponent<LevelManager> ();
				if(GameArea != null){
						_scriptTutorial = GameArea.GetComponent<Tutorial> ();
						_scriptAnimationsSinglePlayer = GameArea.GetComponent<AnimationsSinglePlayer> ();
				}
				_scriptServerHandler = ServerGameObject.GetComponent<ServerHandler>();

				extraTimePrice = GlobalVars.EXTRA_TIME_START_PRICE;

				initValues ();
				
				// initialize and create array with shop items
				shopItems1.Add (new ShopItem () {id = 1, price = 1.59f, doubler = true, 
						productIdiOS = "GemDoubler",
						productIdAndroid = "com.mysticmarbles.gemdoubler"
				});

				// Default gem packs, shown until initiAPItems replaces shopItems1 with store data.
				// Their ids 1 to 5 fall inside the range getItem searches in shopItems1.
				shopItems1.Add (new ShopItem () {id = 2, price = 0.99f, gemAmount = 10000, 
						productIdiOS = "GemPack1",
						productIdAndroid = "com.mysticmarbles.gempack1"
				});
				shopItems1.Add (new ShopItem () {id = 3, price = 2.39f, gemAmount = 26000, 
						productIdiOS = "GemPack2",
						productIdAndroid = "com.mysticmarbles.gempack2"
				});
				shopItems1.Add (new ShopItem () {id = 4, price = 7.99f, gemAmount = 95000, 
						productIdiOS = "GemPack3",
						productIdAndroid = "com.mysticmarbles.gempack3"
				});
				shopItems1.Add (new ShopItem () {id = 5, price = 14.99f, gemAmount = 175000, 
						productIdiOS = "GemPack4",
						productIdAndroid = "com.mysticmarbles.gempack4"
				});
				
				// A title row's title value selects the localization key "shopTitle"+title. Its
				// magician value selects the group color, the sprites and the ES2 key
				// "multiplier"+magician. Item ids follow 10000 + 100 × magician + position, level
				// is the required generalLevel, and multiplier is added to the group multiplier
				// when the item is bought.
				shopItems2.Add (new ShopItem () {title = 1});
				shopItems2.Add (new ShopItem () {id = 10001, level = 1, price = 5000f, multiplier = 1});
				shopItems2.Add (new ShopItem () {id = 10002, level = 1, price = 5000f, multiplier = 1});
				// Items with unlockedWithTutorial stay locked until unlockFreeShopItem runs, even
				// after the player reaches their level, unless they are already owned.
				shopItems2.Add (new ShopItem () {id = 10003, level = 5, price = 5000f, multiplier = 1, unlockedWithTutorial = true});
				shopItems2.Add (new ShopItem () {id = 10004, level = 5, price = 7500f, multiplier = 2});
				shopItems2.Add (new ShopItem () {id = 10005, level = 7, price = 7500f, multiplier = 2});
				shopItems2.Add (new ShopItem () {id = 10006, level = 10, price = 7500f, multiplier = 2});
				shopItems2.Add (new ShopItem () {title = 2, magician = 1});
				shopItems2.Add (new ShopItem () {id = 10101, level = 1, price = 5000f, multiplier = 1, magician = 1});
				shopItems2.Add (new ShopItem () {id = 10102, level = 1, price = 5000f, multiplier = 1, magician = 1});
				shopItems2.Add (new ShopItem () {id = 10103, level = 1, price = 5000f, multiplier = 1, magician = 1});
				shopItems2.Add (new ShopItem () {id = 10104, level = 5, price = 7500f, multiplier = 2, magician = 1});
				shopItems2.Add (new ShopItem () {id = 10105, level = 7, price = 7500f, multiplier = 2, magician = 1});
				shopItems2.Add (new ShopItem () {id = 10106, level = 10, price = 7500f, multiplier = 2, magician = 1});
				shopItems2.Add (new ShopItem () {title = 3, magician = 2});
				shopItems2.Add (new ShopItem () {id = 10201, level = 1, price = 5000f, multiplier = 1, magician = 2});
				shopItems2.Add (new ShopItem () {id = 10202, level = 1, price = 5000f, multiplier = 1, magician = 2});
				shopItems2.Add (new ShopItem () {id = 10203, level = 1, price = 5000f, multiplier = 1, magician = 2});
				shopItems2.Add (new ShopItem () {id = 10204, level = 5, price = 7500f, multiplier = 2, magician = 2});
				shopItems2.Add (new ShopItem () {id = 10205, level = 7, price = 7500f, multiplier = 2, magician = 2});
				shopItems2.Add (new ShopItem () {id = 10206, level = 10, price = 7500f, multiplier = 2, magician = 2});
				shopItems2.Add (new ShopItem () {title = 4, magician = 3});
				shopItems2.Add (new ShopItem () {id = 10301, level = 1, price = 5000f, multiplier = 1, magician = 3});
				shopItems2.Add (new ShopItem () {id = 10302, level = 1, price = 5000f, multiplier = 1, magician = 3});
				shopItems2.Add (new ShopItem () {id = 10303, level = 1, price = 5000f, multiplier = 1, magician = 3});
				shopItems2.Add (new ShopItem () {id = 10304, level = 5, price = 7500f, multiplier = 2, magician = 3});
				shopItems2.Add (new ShopItem () {id = 10305, level = 7, price = 7500f, multiplier = 2, magician = 3});
				shopItems2.Add (new ShopItem () {id = 10306, level = 10, price = 7500f, multiplier = 2, magician = 3});
		}
		
		void Start () {
				initGemText();
		}

		/// <summary>
		/// Also called after a server sync that brought newer data, to reload the balance.
		/// </summary>
		public void initValues() {
				generalGems = ES2.Exists("generalGems") ? ES2.Load<int>("generalGems") : 0;
		}

		public void initGemText(){
				txtGems.GetComponent<UILabel>().text = generalGems.ToString ();
		}

		/// <summary>
		/// Takes the purchase lock and shows the connecting panel with localized "Connecting" text;
		/// it does nothing while a purchase is already running.
		/// </summary>
		public void restoreClicked(){
			if (!makingInAppPurchase) {
				makingInAppPurchase = true;
				
				labelConnecting.key = "Connecting";
				labelConnecting.Localize();
				
				NGUITools.SetActive (PanelConnecting, true);
			}
		}
		
		/// <summary>
		/// Ids 1 to 100 are searched in shopItems1 and all other ids in shopItems2, by a linear
		/// scan that returns the first match or null. For example, 10203 is found in shopItems2.
		/// </summary>
		public ShopItem getItem (int itemId) {

				List<ShopItem> curList = null;

				if (itemId > 0 && itemId <= 100) {
						curList = shopItems1;
				} else {
						curList = shopItems2;
				}
				
				for (int i = 0; i < curList.Count; i++) {
						
						if (curList [i].id == itemId) {
								return curList [i];
						}
				}
				return null;
		}

		/// <summary>
		/// Matches only productIdAndroid, and only in shopItems1; returns null when nothing
		/// matches.
		/// </summary>
		public ShopItem getItemWithiAPId (string inAppId) {

			for (int i = 0; i < shopItems1.Count; i++) {
				
				if (shopItems1 [i].productIdAndroid != null){
					if (shopItems1 [i].productIdAndroid == inAppId) {
						return shopItems1 [i];
					}
				}

			}
			return null;
		}

		/// <summary>
		/// Offers the first non-doubler pack, in list order, whose gemAmount covers the shortfall;
		/// with the default list, a shortfall of 12000 picks id 3 (26000 gems). It then logs
		/// analytics and plays the popup animation and black fade-in, and in extra-time mode it
		/// hides the extra-time panel and moves the gem display.
		/// </summary>
		public void openPopupNoGems (int gemsNeeded) {
				Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
				flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
				flurryParams.Add("Gems", generalGems.ToString());
				flurryParams.Add("Gems needed", gemsNeeded.ToString());
				Plugin.sendFlurry("Open_NoGems", flurryParams);

				int itemId = 0;
				float itemPrice = 0f;
				int itemGemAmount = 0;
				if (shopItems1.Count > 0) {
					
					for (int i = 0; i < shopItems1.Count; i++) {

						// skip gemDoubler
						if(shopItems1 [i].doubler){
							continue;
						}

						if (shopItems1 [i].gemAmount >= gemsNeeded) {
							itemId = shopItems1 [i].id;
							itemPrice = shopItems1 [i].price;
							itemGemAmount = shopItems1 [i].gemAmount;
							
							break;
						}
					}
					
				}
				
				// The buy button is updated only when a pack was found; otherwise its labels and
				// itemId keep their previous values.
				if (itemId > 0 && itemPrice > 0f && itemGemAmount > 0) {
					popupNoGemsLabelButtonBuy.text = itemPrice.ToString ();
					popupNoGemsLabelGemAmount.text = "x " + itemGemAmount.ToString ();
					
					popupNoGemsButtonBuy.itemId = itemId;
				}
				
				if (buyingExtraTime) {
						NGUITools.SetActive (PanelBuyMoreTime, false);
				}

				popupNoGemsOpen = true;
				AudioController.Play ("notice");
				// EnableThenPlay activates the popup object before the forward animation runs.
				ActiveAnimation.Play (popupNoGems.animation, "animPopup", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
				startBlackFadeIn (string.Empty);
				
				if (buyingExtraTime) {
						_scriptAnimationsSinglePlayer.GemsRightToCenter (false);
						_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = false;
				}
		}
						
		/// <summary>
		/// The reverse animation disables the popup when it ends, and the fade-out calls
		/// "fadeOutShopBlack2Complete" by name when it finishes. In extra-time mode this restores
		/// the panel and gem widgets, resumes music paused by buyExtraTime and restarts the time
		/// slider.
		/// </summary>
		public void closePopupNoGems () {
			Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
			flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
			flurryParams.Add("Gems", generalGems.ToString());
			Plugin.sendFlurry("Close_NoGems", flurryParams);

			ActiveAnimation.Play (popupNoGems.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
			
			startBlackFadeOut ("fadeOutShopBlack2Complete");
			
			if (buyingExtraTime) {
				
				_scriptAnimationsSinglePlayer.GemsRightToCenter (true);
				_scriptAnimationsSinglePlayer.buttonAddGems.isEnabled = true;

				if(AudioController.IsMusicPaused()){
					//Unpause music that was paused, when NoGems-popup was opened
					AudioController.UnpauseMusic(0f);
				}
				
				NGUITools.SetActive (PanelBuyMoreTime, true);
				_scriptAnimationsSinglePlayer.startTimeSlider ();
			}
			
			popupNoGemsOpen = false;
		}

		/// <summary>
		/// Picks the fade-out callback from the context: 4 for boosts, 6 for extra time, 5 if the
		/// mission window is open, otherwise 3. Only buyingBoosts is reset here; buyingExtraTime
		/// keeps its value.
		/// </summary>
		public void closePopupAndOpenShop () {
				ActiveAnimation.Play (popupNoGems.animation, "animPopup", AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);

				if(buyingBoosts){
						buyingBoosts = false;
						startBlackFadeOut("fadeOutShopBlack4Complete");
				} else {
						if(buyingExtraTime){
								startBlackFadeOut("fadeOutShopBlack6Complete");
						} else {
								if(_scriptMissionManager.MissionWindowIsOpen){
										startBlackFadeOut("fadeOutShopBlack5Complete");
								} else {
										startBlackFadeOut("fadeOutShopBlack3Complete");
								}
						}
				}

				popupNoGemsOpen = false;
		}
		
		/// <summary>
		/// Tweens popupBlack from fully transparent to 80 percent over
		/// GlobalVars.UI_TIME_BLACKFADE. The action name becomes the TweenColor finish callback,
		/// and Reset before Play makes each call start from the "from" color.
		/// </summary>
		public void startBlackFadeIn (string action) {
			if(!isMainMenu){
				NGUITools.SetActive (PanelBlackAbovePopup, true);
				PanelBlackAbovePopup.GetComponent<UIPanel>().widgetsAreStatic = false;
			}

			popupBlack.SetActive (true);
			popupBlack.GetComponent<TweenColor> ().from = GlobalVars.COLOR_TRANSPARENT_FULL;
			popupBlack.GetComponent<TweenColor> ().to = GlobalVars.COLOR_TRANSPARENT_80;
			popupBlack.GetComponent<TweenColor> ().duration = GlobalVars.UI_TIME_BLACKFADE;
			popupBlack.GetComponent<TweenColor> ().callWhenFinished = action;
			popupBlack.GetComponent<TweenColor> ().enabled = true;
			popupBlack.GetComponent<TweenColor> ().Reset ();
			popupBlack.GetComponent<TweenColor> ().Play (true);
		}
		
		/// <summary>
		/// Runs the same tween in reverse with a fixed 0.5 s duration. It does not deactivate
		/// PanelBlackAbovePopup; fadeOutComplete does that.
		/// </summary>
		public void startBlackFadeOut (string action) {

			if(!isMainMenu){
				PanelBlackAbovePopup.GetComponent<UIPanel>().widgetsAreStatic = false;
			}

			popupBlack.SetActive (true);
			popupBlack.GetComponent<TweenColor> ().from = GlobalVars.COLOR_TRANSPARENT_80;
			popupBlack.GetComponent<TweenColor> ().to = GlobalVars.COLOR_TRANSPARENT_FULL;
			popupBlack.GetComponent<TweenColor> ().duration = 0.5f;
			popupBlack.GetComponent<TweenColor> ().callWhenFinished = action;
			popupBlack.GetComponent<TweenColor> ().enabled = true;
			popupBlack.GetComponent<TweenColor> ().Reset ();
			popupBlack.GetComponent<TweenColor> ().Play (true);
		}
		
		/// <summary>
		/// widgetsAreStatic is kept false during fades so the panel tracks the tweened widgets;
		/// this turns it back on before hiding the panel.
		/// </summary>
		public void fadeOutComplete () {
			if(!isMainMenu){
				PanelBlackAbovePopup.GetComponent<UIPanel>().widgetsAreStatic = true;
			}

			NGUITools.SetActive (PanelBlackAbovePopup, false);
		}

		/// <summary>
		/// Builds the store tiles now if iAPManager has downloaded them, otherwise starts polling
		/// every 5 s. It always builds the gem-item tiles, and each call adds another set of those
		/// tiles and magicianItemGameObjects entries.
		/// </summary>
		public void initShopItems () {
			if (!iAPAdded) {

				if(iAPManager.Instance.hasDownloaded()){
					initiAPItems();
				} else {
					InvokeRepeating("recheckDownloadStatus", 5, 5);
				}
			}

			initBasicItems();
		}

		/// <summary>
		/// The first recheckLimit−1 calls try to build the store tiles if they are ready; the call
		/// that reaches the limit resets the counter and stops the repeating invoke.
		/// </summary>
		private void recheckDownloadStatus(){
			iAPCheckingStarted = true;
			recheckCount += 1;
			if (recheckCount >= recheckLimit) {
				recheckCount = 0;
				iAPCheckingStarted = false;
				CancelInvoke("recheckDownloadStatus");
			} else {
				if(!iAPAdded && iAPManager.Instance.hasDownloaded()){
					initiAPItems();
				}
			}
		}

		/// <summary>
		/// Replaces shopItems1 with store products when the store returned any, adds a tile to
		/// grid1 for each entry and marks the store tiles as added. When the count is 0, it shows
		/// the loading text and starts polling again.
		/// </summary>
		private void initiAPItems () {

			// also cancel the possibly running invoke, cause next button play doesn't reinit shopitems,
			// but otherwise the expectation is that recheck keeps going
			int amountOfiAPItems = iAPManager.Instance.getiAPCount();
			
			grid1 = shopGrid1.GetComponent<UIGrid> ();
			
			if(amountOfiAPItems > 0){
				if(iAPCheckingStarted){
					
					CancelInvoke("recheckDownloadStatus");
				}

				GoogleSkuInfo gemDoubler = iAPManager.Instance.getiAPGemDoubler();
				GoogleSkuInfo[] iAPitems = iAPManager.Instance.getiAPItems();

				// If the store returned neither a doubler nor packs, the existing shopItems1 is
				// kept and tiles are built from it.
				if(gemDoubler != null || iAPitems != null){

					shopItems1 = new List<ShopItem> ();

					if(gemDoubler != null){

						shopItems1.Add(new ShopItem(){
							id = 1,
							productIdAndroid = gemDoubler.productId,
							name = gemDoubler.title,
							price = float.Parse(gemDoubler.priceAmountMicros.ToString())/1000000f,
							doubler = true
						});

						idOfGemDoubler = 1;
					}

					if(iAPitems != null){

						int amountOfGemPacks = 0;
						// The loop reads getiAPCount() minus one entries of iAPitems; a count of 5
						// reads indices 0 to 3 and assigns ids 2 to 5.
						amountOfGemPacks = amountOfiAPItems - 1;

						for(int i=0; i < amountOfGemPacks; i++){

							// The gem amount is the first space-separated word of the store title,
							// so a title such as "26000 Gems" gives 26000. int.Parse throws if
							// that word is not an integer.
							string[] tempString1 = iAPitems[i].title.Split(' ');
							int curGemAmount = int.Parse(tempString1[0].ToString());

							// Packs that parse to 0 or less are skipped, and their id (i + 2) is
							// left unused.
							if(curGemAmount > 0){

								shopItems1.Add(new ShopItem(){
									id = i + 2,
									productIdAndroid = iAPitems[i].productId,
									name = iAPitems[i].title,
									price = float.Parse(iAPitems[i].priceAmountMicros.ToString())/1000000f,
									gemAmount = curGemAmount
								});
							}
						}
					}
					
				}
				
				// Holds the name of the last title tile built; each buy button stores it as
				// shopListParentTile.
				string curTitle = string.Empty;
				List<ShopItem> tempShopItems = shopItems1;
				int shopItemCount = 0;

				if (tempShopItems.Count > 0) {
					for (int i = 0; i < tempShopItems.Count; i++) {
						
						shopItemCount += 1;
						
						GameObject newItem = null;
						
						// Tile names are zero-padded counters; the 12th tile is "shopItem012".
						// buyItem looks up title tiles by these names through shopListParentTile.
						string curItemName = "shopItem" + shopItemCount.ToString ("000");
						if (tempShopItems [i].title > 0) {
							
							curTitle = curItemName;
							
							newItem = NGUITools.AddChild (shopGrid1, shopItemTitlePrefab);
							newItem.transform.Find ("txt-title").GetComponent<UILocalize> ().key = "shopTitle" + tempShopItems [i].title;
							newItem.transform.Find ("txt-title").GetComponent<UILocalize> ().Localize ();
						} else {
							newItem = NGUITools.AddChild (shopGrid1, shopItemPrefab);
							newItem.GetComponent<PanelItem> ().unlockItem ();
							newItem.GetComponent<PanelItem> ().itemId = tempShopItems [i].id;
							
							GameObject txtTitle = newItem.transform.Find ("txt-title").gameObject;
							GameObject btnBuy = newItem.transform.Find ("button-buy").gameObject;
							
							// Real-money tiles show the plain price and hide the lock and the
							// gem-price parts.
							NGUITools.SetActive (btnBuy.transform.Find ("price-no-gems").gameObject, true);
							NGUITools.SetActive (newItem.transform.Find ("multiplier").gameObject, true);
							NGUITools.SetActive (btnBuy.transform.Find ("locked").gameObject, false);
							NGUITools.SetActive (btnBuy.transform.Find ("price-with-gems").gameObject, false);
							
							shopItem1Buybuttons.Add (btnBuy.GetComponent<UIButton>());
							
							btnBuy.transform.Find ("price-no-gems/txt-price").GetComponent<UILabel> ().text = tempShopItems [i].price.ToString ();
							
							newItem.transform.Find ("multiplier/txt-multiplier").GetComponent<UILabel> ().text = Localization.Localize ("No ads");
							
							newItem.transform.Find ("icon").GetComponent<UISprite> ().spriteName = "item" + tempShopItems [i].id;
							newItem.transform.Find ("icon").GetComponent<UISprite> ().MakePixelPerfect();
							
							if(!tempShopItems [i].doubler){
								txtTitle.GetComponent<UILabel> ().text = tempShopItems [i].gemAmount + " " + Localization.Localize ("Gems");
							} else {
								txtTitle.GetComponent<UILocalize> ().key = "iAPGemDoubler";
								txtTitle.GetComponent<UILocalize> ().Localize ();
								
								// The doubler button is captured so it can be disabled later, and
								// it starts disabled if "dblr" already equals 1.
								btnBuyGemDoubler = btnBuy.GetComponent<btnGeneral>();
								if(ES2.Exists("dblr") && ES2.Load<int>("dblr") == 1) {
										btnBuy.GetComponent<btnGeneral>().disable();
								}
							}
							
							// Type 1 and shopList 1 mark this as a real-money button; thisItem is
							// looked up again through getItem by id.
							btnBuy.GetComponent<btnGeneral> ().type = 1; // gems
							btnBuy.GetComponent<btnGeneral> ().itemId = tempShopItems [i].id;
							btnBuy.GetComponent<btnGeneral> ().shopList = 1;
							btnBuy.GetComponent<btnGeneral> ().thisItem = getItem (tempShopItems [i].id);
							btnBuy.GetComponent<btnGeneral> ().shopListParentTile = curTitle;
						}
						
						newItem.name = curItemName;

					}
				}
				
				grid1.Reposition ();
				
				// Setting this stops polling and resume handling from building the store tiles
				// again.
				iAPAdded = true;
				
				NGUITools.SetActive(txtLoadingShop, false);
			} else {
				iAPAdded = false;
				
				NGUITools.SetActive(txtLoadingShop, true);
				InvokeRepeating("recheckDownloadStatus", 5, 5);
			}
		}

		public void repositionGrids(){

			shopGrid1.GetComponent<UIGrid>().Reposition();
			shopGrid2.GetComponent<UIGrid>().Reposition();
		}
		
		/// <summary>
		/// Builds grid2 from shopItems2. Title tiles get the group multiplier label, color,
		/// background and character sprite; item tiles get level, price, multiplier and icon.
		/// setShopItemStatuses then applies the lock states.
		/// </summary>
		private void initBasicItems () {
				grid2 = shopGrid2.GetComponent<UIGrid> ();
				
				string curTitle = "";
				List<ShopItem> tempShopItems = shopItems2;
				int shopItemCount = 0;
				if (tempShopItems.Count > 0) {
						for (int i = 0; i < tempShopItems.Count; i++) {
								
								shopItemCount += 1;
								
								GameObject newItem = null;
								
								string curItemName = "shopItem" + shopItemCount.ToString ("000");
								if (tempShopItems [i].title > 0) {
										curTitle = curItemName;

									newItem = NGUITools.AddChild (shopGrid2, shopItemTitleWithMultiplierPrefab);
										newItem.transform.Find ("txt-title").GetComponent<UILocalize> ().key = "shopTitle" + tempShopItems [i].title;
										newItem.transform.Find ("txt-title").GetComponent<UILocalize> ().Localize ();

										int curMagicianMultiplier = 0;
										// The group multiplier comes from the ES2 key
										// "multiplier"+magician and defaults to 0 when absent.
										curMagicianMultiplier = ES2.Exists("multiplier"+tempShopItems[i].magician) ? ES2.Load<int>("multiplier"+tempShopItems[i].magician) : 0;

										newItem.transform.Find ("txt-multiplier").GetComponent<UILabel> ().text = Localization.Localize("Multiplier") + ": " + curMagicianMultiplier;
										Transform colorBackground = newItem.transform.Find ("background-color").transform;
										// Stretches the colored background to cover the title row
										// plus GENERAL_MAGICIAN_ITEMS item rows; with 6 items and
										// row height H, it spans 7H.
										colorBackground.localScale = new Vector3(colorBackground.transform.localScale.x, (GlobalVars.GENERAL_MAGICIAN_ITEMS + 1) * GlobalVars.SHOP_ITEM_HEIGHT, colorBackground.transform.localScale.z);
										// COLOR_CHARACTER_TITLE is indexed by magician, so every
										// magician value in the list must be a valid index in it.
										newItem.transform.Find ("background-color").GetComponent<UITiledSprite> ().color = GlobalVars.COLOR_CHARACTER_TITLE [tempShopItems [i].magician];
										
										// Sprite names are 1-based, so magician 0 uses
										// "bg-shop-title1" and "title1".
										newItem.transform.Find ("background").GetComponent<UITiledSprite> ().spriteName = "bg-shop-title" + (tempShopItems [i].magician + 1);
										newItem.transform.Find ("background").GetComponent<UITiledSprite> ().MakePixelPerfect();
										
										newItem.transform.Find ("character").GetComponent<UISprite> ().spriteName = "title" + (tempShopItems [i].magician + 1);
										newItem.transform.Find ("character").GetComponent<UISprite> ().MakePixelPerfect();

								} else {
										newItem = NGUITools.AddChild (shopGrid2, shopItemPrefab);
									magicianItemGameObjects.Add(newItem);
										newItem.GetComponent<PanelItem> ().itemId = tempShopItems [i].id;
										
										GameObject txtTitle = newItem.transform.Find ("txt-title").gameObject;
										GameObject btnBuy = newItem.transform.Find ("button-buy").gameObject;

									shopItem2Buybuttons.Add (btnBuy.GetComponent<UIButton>());
									
										btnBuy.transform.Find ("locked/level/txt-level").GetComponent<UILabel> ().text = tempShopItems [i].level.ToString ();
										btnBuy.transform.Find ("price-with-gems/price/txt-price").GetComponent<UILabel> ().text = tempShopItems [i].price.ToString ();
										
										newItem.transform.Find ("multiplier/txt-multiplier").GetComponent<UILabel> ().text = Localization.Localize("Multiplier") + ": +" + tempShopItems [i].multiplier;
										
										newItem.transform.Find ("icon").GetComponent<UISprite> ().spriteName = "item" + tempShopItems [i].id;
										newItem.transform.Find ("icon").GetComponent<UISprite> ().MakePixelPerfect();
										
										// The localization key is "shopItem"+id, for example
										// "shopItem10203". It is separate from the
										// "shopItem012"-style object names.
										txtTitle.GetComponent<UILocalize> ().key = "shopItem" + tempShopItems [i].id;
										txtTitle.GetComponent<UILocalize> ().Localize ();
										
										btnBuy.GetComponent<btnGeneral> ().type = 2; // magicians / boosts
										btnBuy.GetComponent<btnGeneral> ().itemId = tempShopItems [i].id;
										btnBuy.GetComponent<btnGeneral> ().shopList = 2;
										btnBuy.GetComponent<btnGeneral> ().thisItem = getItem (tempShopItems [i].id);
										btnBuy.GetComponent<btnGeneral> ().shopListParentTile = curTitle;
								}
								
								newItem.name = curItemName;

						}
				}
				
				grid2.Reposition ();

				// The lock state depends on _scriptLevelManager.generalLevel at this moment; it is
				// recomputed after server syncs.
				setShopItemStatuses();
		}

		/// <summary>
		/// For each item tile: below its level, the item is locked and shows the level. At or above
		/// its level, or for a tutorial item, an owned item is disabled and shown unlocked, a
		/// tutorial item stays locked and other items become buyable. At level 6, 10004 (level 5)
		/// is buyable and 10005 (level 7) is locked.
		/// </summary>
		public void setShopItemStatuses(){

			int shopListItemCount = magicianItemGameObjects.Count;

			if (shopListItemCount > 0) {
				
				for (int i = 0; i < shopListItemCount; i++) {
					
					PanelItem curPanelItem = magicianItemGameObjects[i].GetComponent<PanelItem>();
					ShopItem curShopItem = getItem(curPanelItem.itemId);
					
					if(_scriptLevelManager.generalLevel >= curShopItem.level || curShopItem.unlockedWithTutorial){
						if(ES2.Exists("item"+curPanelItem.itemId) && ES2.Load<int>("item"+curPanelItem.itemId) == 1){
							
							curPanelItem.buttonBuy.GetComponent<btnGeneral>().disable();
							curPanelItem.unlockItem();
						} else {
							
							if(curShopItem.unlockedWithTutorial){
								curPanelItem.buttonBuy.GetComponent<btnGeneral>().lockButton(curShopItem.level);
								curPanelItem.lockItem();
								
							} else {
								curPanelItem.buttonBuy.GetComponent<btnGeneral>().unlockButton();
								curPanelItem.unlockItem();
							}
						}
					} else {
						curPanelItem.buttonBuy.GetComponent<btnGeneral>().lockButton(curShopItem.level);
						curPanelItem.lockItem();
					}
				}
			}
		}

		/// <summary>
		/// Sets the price label of each tutorial item to "0", unlocks it and records its id (the
		/// last one found if there are several). It then scrolls grid2 to local y 170 over 1.25 s,
		/// and moveToFreeItemDone runs when the scroll finishes.
		/// </summary>
		public void unlockFreeShopItem () {

			int shopListItemCount = magicianItemGameObjects.Count;

			if (shopListItemCount > 0) {
				
				for (int i = 0; i < shopListItemCount; i++) {
					
					PanelItem curPanelItem = magicianItemGameObjects[i].GetComponent<PanelItem>();
					ShopItem curShopItem = getItem(curPanelItem.itemId);

					if(curShopItem.unlockedWithTutorial){
					
						tutorialFreeItem = curShopItem.id;

						curPanelItem.buttonBuy.transform.Find("price-with-gems/price/txt-price").GetComponent<UILabel> ().text = "0";
						curPanelItem.buttonBuy.GetComponent<btnGeneral>().unlockButton();
						curPanelItem.unlockItem();
					}
				}

				LeanTween.moveLocal(shopGrid2, new Vector3(0, 170, 0), 1.25f, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeOutBack, "onComplete", "moveToFreeItemDone", "onCompleteTarget", gameObject});
			}
		}

		/// <summary>
		/// Needs _scriptTutorial, so GameArea must be assigned.
		/// </summary>
		private void moveToFreeItemDone(){

			_scriptTutorial.highlightFreeItem();
		}

		/// <summary>
		/// Returns the owned ids as a comma-separated string: "1" first if the doubler is owned,
		/// then owned gem items in list order, skipping title rows. Owning the doubler, 10001 and
		/// 10104 gives "1,10001,10104"; without the doubler it gives "10001,10104". Owning nothing
		/// gives an empty string.
		/// </summary>
		public string boughtItemsToString () {

			string openedItems = string.Empty;

			if(ES2.Exists("item"+idOfGemDoubler) && ES2.Load<int>("item"+idOfGemDoubler) == 1) {
				openedItems = "1";
			}

			List<ShopItem> tempShopItems = shopItems2;
			if (tempShopItems.Count > 0) {
					for (int i = 0; i < tempShopItems.Count; i++) {
							
							if (tempShopItems [i].title == 0 && ES2.Exists ("item" + tempShopItems [i].id) && ES2.Load<int>("item" + tempShopItems [i].id) == 1) {
							
									if (openedItems == string.Empty) {
											openedItems += tempShopItems [i].id.ToString ();
									} else {
											openedItems += "," + tempShopItems [i].id;
									}
							}
					}
			}

				return openedItems;
		}
		
		/// <summary>
		/// With enough gems, this deducts the price with the counter animation and completes
		/// mission missionIndex+1. Otherwise it opens the no-gems popup with the shortfall; a price
		/// of 5000 with 3200 gems asks for 1800.
		/// </summary>
		public bool buyMission (int missionIndex, int id, int price) {
				if (generalGems >= price) {
						removeGems (price, true);
						_scriptMissionManager.completeMission (missionIndex + 1, true, true);

						Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
						flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
						flurryParams.Add("Gems", generalGems.ToString());
						flurryParams.Add("Id", id.ToString());
						Plugin.sendFlurry("Buy_Mission", flurryParams);

						return true;
				} else {
						openPopupNoGems (price - generalGems);
						return false;
				}
		}
		
		/// <summary>
		/// Makes the checkmark fully opaque, plays its animation and waits for the clip's length.
		/// </summary>
		private IEnumerator animCheckmark (GameObject checkmark) {
				checkmark.GetComponent<UISprite> ().color = GlobalVars.COLOR_FULL;
				ActiveAnimation.Play (checkmark.animation, "animCheckmark", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
				yield return new WaitForSeconds (checkmark.animation.clip.length);
		}

		/// <summary>
		/// An unknown id makes getItem return null, and reading doubler then throws
		/// NullReferenceException.
		/// </summary>
		public bool isDoubler (int itemId) {
				ShopItem curItem = getItem (itemId);
				if (curItem.doubler) {
						return true;
				}
				return false;
		}
		
		/// <summary>
		/// buyingExtraTime is set in both branches. On success the gems are removed without the
		/// counter, the label is set directly and the price doubles. On failure, playing
		/// "singleplayer" music is paused and the popup asks for the shortfall; closePopupNoGems
		/// resumes the music.
		/// </summary>
		public bool buyExtraTime () {
				buyingExtraTime = true;
				if (generalGems >= extraTimePrice) {
						removeGems (extraTimePrice, false);
						txtGems.GetComponent<UILabel> ().text = generalGems.ToString ();

						Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
						flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
						flurryParams.Add("Gems", generalGems.ToString());
						flurryParams.Add("Price", extraTimePrice.ToString());
						Plugin.sendFlurry("Buy_ExtraTime", flurryParams);

						int resultingPrice = extraTimePrice * 2;
						extraTimePrice = resultingPrice;
						return true;
				} else {
						
						if (AudioController.IsPlaying ("singleplayer")) {
								AudioController.PauseMusic (0f);
						}

						openPopupNoGems (extraTimePrice - generalGems);
						return false;
				}
						
		}

		/// <summary>
		/// Syncs the user with the server first, reloading levels, gems, item states and missions
		/// if the server had newer data, so the purchase starts from current state. The outcome
		/// arrives through the billing events.
		/// </summary>
		private IEnumerator syncAndPurchasePhase1(string product){

			yield return _scriptServerHandler.StartCoroutine ("initUser");

			if (_scriptServerHandler.serverHadNewerData()) {			
				_scriptLevelManager.initValues ();
				_scriptLevelManager.initProgressBar ();

				initValues ();
				initGemText ();
				setShopItemStatuses();

				_scriptMissionManager.initValues ();
				_scriptMissionManager.loadActiveMissions (false);
			}

			GoogleIAB.purchaseProduct(product);

		}

		/// <summary>
		/// Runs the same sync after a granted purchase, then hides the connecting panel and
		/// releases both lock flags.
		/// </summary>
		private IEnumerator syncAndPurchasePhase2(){

			yield return _scriptServerHandler.StartCoroutine ("initUser");
			
			if (_scriptServerHandler.serverHadNewerData()) {			
				_scriptLevelManager.initValues ();
				_scriptLevelManager.initProgressBar ();
				
				initValues ();
				initGemText ();
				setShopItemStatuses();
				
				_scriptMissionManager.initValues ();
				_scriptMissionManager.loadActiveMissions (false);
			}

			NGUITools.SetActive (PanelConnecting, false);
			makingInAppPurchase = false;
			connectingToServer = false;

		}
		
		/// <summary>
		/// Ids 1 to 99 are real-money items: a purchase starts only if the player has an id and no
		/// purchase is running, and true means it started. Other ids are gem items: the tutorial
		/// free item is handled once without charging gems, and other items are bought if the
		/// balance covers the price.
		/// </summary>
		public bool buyItem (int itemId, GameObject butBuy) {
				
				ShopItem curItem = getItem (itemId);
				int item1or2 = -1;

				if (itemId > 0 && itemId < 100){
						item1or2 = 1;
				} else {
						item1or2 = 2;
				}

				if(item1or2 == 1 && curItem.productIdAndroid != string.Empty){

					Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
					flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
					flurryParams.Add("Gems", generalGems.ToString());
					flurryParams.Add("iAPid", curItem.productIdAndroid.ToString());
					Plugin.sendFlurry("IAP_Clicked", flurryParams);

					if(!_scriptServerHandler.hasPlayerId()){
						return false;
					}

					if(!connectingToServer && !makingInAppPurchase){
						makingInAppPurchase = true;
						
						labelConnecting.key = "Connecting";
						labelConnecting.Localize();
						
						NGUITools.SetActive (PanelConnecting, true);
						
						// With auto-verification off, the purchase is reported through
						// purchaseCompleteAwaitingVerificationEvent and validated by the server.
						GoogleIAB.setAutoVerifySignatures(false);
						StartCoroutine(syncAndPurchasePhase1(curItem.productIdAndroid));
						return true;
					} else {
						return false;
					}

				} else if (item1or2 == 2) {
						
						if (itemId == tutorialFreeItem) {

							int curMultiplier = 0;
							curMultiplier = ES2.Exists("multiplier"+curItem.magician) ? ES2.Load<int>("multiplier"+curItem.magician) : 0;

							// flurry
							Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
							flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
							flurryParams.Add("Gems", generalGems.ToString());
							Plugin.sendFlurry("Tutorial4_Step1", flurryParams);

							// Shows the stored group multiplier plus one on the title tile named
							// in shopListParentTile; no gems change on this path.
							shopGrid2.transform.Find(butBuy.GetComponent<btnGeneral>().shopListParentTile).transform.Find("txt-multiplier").GetComponent<UILabel> ().text = Localization.Localize("Multiplier") + ": " + (curMultiplier+1);

							_scriptTutorial.showTutorialMessage(95);
							tutorialFreeItem = 0;

							AudioController.Play ("cash-register");
							return true;
						} else {
							// The float price is cast to int, so 7500f is compared as 7500.
							if (generalGems >= (int)curItem.price) {
									
									int curMultiplier = 0;
									curMultiplier = ES2.Exists("multiplier"+curItem.magician) ? ES2.Load<int>("multiplier"+curItem.magician) : 0;

									int resultingPrice = (int)curItem.price;
									removeGems (resultingPrice, true);

									Dictionary<string, string> flurryParams = new Dictionary<string, string> ();
									flurryParams.Add("Level", _scriptLevelManager.generalLevel.ToString());
									flurryParams.Add("Gems", generalGems.ToString());
									flurryParams.Add("Id", itemId.ToString());
									flurryParams.Add("Price", resultingPrice.ToString());
									Plugin.sendFlurry("Buy_Item", flurryParams);

									ES2.Save (1, "item" + itemId);
									// Adds the item's multiplier to its group; a group at 3 that
									// buys 10104 (+2) stores 5, and the title then reads
									// "Multiplier: 5".
									ES2.Save (curMultiplier + curItem.multiplier, "multiplier" + curItem.magician);
									shopGrid2.transform.Find (butBuy.GetComponent<btnGeneral> ().shopListParentTile).transform.Find ("txt-multiplier").GetComponent<UILabel> ().text = Localization.Localize("Multiplier") + ": " + (curMultiplier + curItem.multiplier);

									AudioController.Play ("cash-register");
									
									return true;
							} else {
									openPopupNoGems ((int)curItem.price - generalGems);
									return false;
							}
						}
				}
				
				return false;
		}
	
		public bool getPopupNoGemsOpen(){
			return popupNoGemsOpen;
		}
	
		/// <summary>
		/// Saves the new balance immediately; the counter animation is optional. When animating, it
		/// stops any running counter and animates from the old balance, so 500 plus 10000 counts
		/// from 500 up to 10500.
		/// </summary>
		public void addGems (int amount, bool doCountdown) {
				generalGems = generalGems + amount;
				ES2.Save (generalGems, "generalGems");
				if(doCountdown){
						newCountStarted = true;
						
						if(countingGems){
								StopCoroutine("gemCounter");
						}

						newCountStarted = false;
						counterStart = generalGems-amount;

						StartCoroutine("gemCounter");
				}
		}
		
		/// <summary>
		/// Subtracts the amount as given; the buy methods check the balance before calling this.
		/// When animating, it counts down from the old balance.
		/// </summary>
		public void removeGems (int amount, bool doCountdown) {
				generalGems = generalGems - amount;
				ES2.Save (generalGems, "generalGems");
				
				if(doCountdown){
						newCountStarted = true;
						
						if(countingGems){
								StopCoroutine("gemCounter");
						}
						
						newCountStarted = false;
						counterStart = generalGems+amount;
						
						StartCoroutine("gemCounter");
				}
		}
		
		/// <summary>
		/// Advances the gem label one step per frame from counterStart to generalGems. The step
		/// size depends on the difference: 5 up to 100 (exactly 100 still uses 5), 25 below 1000,
		/// 100 below 10000 and 500 above that. Going from 500 to 10500 takes 21 frames.
		/// </summary>
		public IEnumerator gemCounter () {

				int startValue = counterStart;
				int limitValue = generalGems;

				int difference = 0;
				if(limitValue > startValue){
						difference = limitValue-startValue;
				} else {
						difference = startValue-limitValue;
				}

				int step = 5; // diff under 100
				if(difference > 100 && difference < 1000){
						step = 25;
				} else if(difference >= 1000 && difference < 10000){
						step = 100;
				} else if(difference >= 10000) {
						step = 500;
				}

				countingGems = true;

				int tmp = 0;

				if (limitValue > startValue) {
						for (int i = startValue; i <= limitValue; i += step) {
								tmp = i;
								txtGems.GetComponent<UILabel> ().text = i.ToString ();
								AudioController.Play ("coin-count");

								// An interruption writes the final value before exiting, so the
								// label always ends at limitValue.
								if (newCountStarted) {
										
										txtGems.GetComponent<UILabel> ().text = limitValue.ToString ();
										countingGems = false;
										newCountStarted = false;
										
										yield break;
								}
								yield return null;
						}
						// The closing "coins" sound plays only when counting up; counting down is
						// silent.
						AudioController.Play ("coins");
				} else {
						for (int i = startValue; i >= limitValue; i -= step) {
								tmp = i;
								txtGems.GetComponent<UILabel> ().text = i.ToString ();
								if (newCountStarted) {
										
										txtGems.GetComponent<UILabel> ().text = limitValue.ToString ();
										countingGems = false;
										newCountStarted = false;
										
										yield break;
								}
								yield return null;
						}
				}

				// Snaps the label to the final value when the step overshoots; a difference of 130
				// with step 25 stops at start+125 and then shows start+130.
				if (tmp != limitValue) {
						txtGems.GetComponent<UILabel> ().text = limitValue.ToString ();
				}

				countingGems = false;

				yield break;
		}
		
		/// <summary>
		/// Uses the same stepping as gemCounter for any label and any pair of values. It ignores
		/// newCountStarted and countingGems, so nothing in this class interrupts it.
		/// </summary>
		public IEnumerator gemCounterAnimator (int startValue, int limitValue, GameObject txtLabel) {
				
				int difference;
				if(limitValue > startValue){
						difference = limitValue-startValue;
				} else {
						difference = startValue-limitValue;
				}
				
				int step = 5; // diff under 100
				if(difference > 100 && difference < 1000){
						step = 25;
				} else if(difference >= 1000 && difference < 10000) {
						step = 100;
				} else if(difference >= 10000) {
						step = 500;
				} 
				
				int tmp = 0;
				
				if (limitValue > startValue) {
						for (int i = startValue; i <= limitValue; i += step) {
								tmp = i;
								txtLabel.GetComponent<UILabel> ().text = i.ToString ();
								AudioController.Play ("coin-count");
								yield return null;
						}
						AudioController.Play ("coins");
				} else {
						for (int i = startValue; i >= limitValue; i -= step) {
								tmp = i;
								txtLabel.GetComponent<UILabel> ().text = i.ToString ();
								yield return null;
						}
				}
				
				if (tmp != limitValue) {
						txtLabel.GetComponent<UILabel> ().text = limitValue.ToString ();
				}
				
				yield break;
		}
}
