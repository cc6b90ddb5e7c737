/*
 * Builds the single-player scene in one pass and reads its board back as text. Build_1playerNew
 * makes the UI root and a camera scaled to the screen height first, then the managers, the game
 * area with its scripts, the tile pool and the board, then the HUD labels, fades, panels and
 * buttons. Along the way it sets the scripts' fields to the objects they use and points each
 * button's message at the script that handles it, and it ends with one FillBlanks call per script.
 * SocialButton builds the share buttons. Boards_1playerNew reads the game area's private
 * tileValues and uses the camera made here to print the board with its screen position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using static Start.SceneBuilder;

namespace Start
{
	/// <summary>
	/// The 1playerNew scene: GameArea (game, animations, tutorial, server, ads), the shop, mission,
	/// level and boost managers, the tile pool with its prefabs, and the panels, black fades, popups
	/// and buttons whose messages reach those scripts. The board's world points are the screen
	/// points of a 320x480 screen: Camera.main scales a larger screen down to them.
	/// </summary>
	public static partial class Scenes
	{
		/// <summary>World units of the board: the top-left cell's centre and the cell size.</summary>
		const float SpLeft = 20f, SpTop = 400f, SpCell = 40f;

		static void Build_1playerNew()
		{
			GameObject ui = Blank("UI Root");
			Add<UIRoot>(ui);
			GameObject camObj = Obj("Main Camera");
			Camera cam = Add<Camera>(camObj);
			// A 960-pixel-high screen gives 480 / 960 = 0.5 units per pixel, so the 480 world
			// units of height fill it; on a 480-pixel-high screen the value is 1 and world and
			// screen points match.
			cam.unitsPerPixel = 480f / Screen.height;
			// Registered as Camera.main, which Boards_1playerNew uses to turn the board's world
			// points into screen points.
			Camera.main = cam;

			// The managers first, so they are awake when the game area wakes.
			GameObject shopObj = Obj("ShopItemManager"), missionsObj = Obj("Missions"), levelObj = Obj("Level"), boostObj = Obj("BoostItemManager");
			ShopItemManager shop = Add<ShopItemManager>(shopObj);
			MissionManager missions = Add<MissionManager>(missionsObj);
			LevelManager level = Add<LevelManager>(levelObj);
			Add<BoostItemManager>(boostObj);
			// BoostItemManager and BoostItemHandler share one object, so boostObj is both the
			// manager the other scripts reference and the target of the boost buttons' messages.
			BoostItemHandler boosts = Add<BoostItemHandler>(boostObj);

			GameObject areaObj = Obj("GameArea");
			GameAreaSinglePlayer area = Add<GameAreaSinglePlayer>(areaObj);
			AnimationsSinglePlayer anims = Add<AnimationsSinglePlayer>(areaObj);
			Tutorial tut = Add<Tutorial>(areaObj);
			Add<ServerHandler>(areaObj);
			Add<AdScript>(areaObj);

			// The tile pool and its prefabs.
			TilePool pool = Add<TilePool>(area.TilePoolObject = Obj("TilePool"));
			// Each tile type fills the public TilePool field named tile plus its number (a type 3
			// would go to tile3); GetField returns null for a name the pool lacks, and SetValue
			// then throws a NullReferenceException.
			foreach (int t in TileTypes)
				typeof(TilePool).GetField("tile" + t).SetValue(pool, TilePrefab(t));

			// The board: the marbles' parent is placed so their local points are world points.
			GameObject board = Obj("Board");
			// x = 160 is half of the 320-unit width that the camera maps the screen onto.
			board.transform.localPosition = new Vector3(160, 0, 0);
			area.ingameMarbles = Obj("ingameMarbles", board);
			// The top-left cell is centred at (20, 400) with 40-unit cells; by these numbers eight
			// cells span the 320-unit width, with centres from 20 to 300.
			area.leftTopCorner = new Vector3(SpLeft, SpTop, 0);
			area.tileSizeX = area.tileSizeY = SpCell;
			// Bits 10 and 11 set (1024 + 2048 = 3072): a mask of layers 10 and 11 only.
			area.hitLayerMask = (1 << 10) | (1 << 11);

			// References between the scripts.
			area.Missions = anims.Missions = shop.Missions = level.Missions = missionsObj;
			area.Level = anims.Level = shop.Level = missions.Level = boosts.Level = levelObj;
			area.shopItemManager = anims.ShopItemManager = level.shopItemManager = missions.shopItemManager = shopObj;
			area.boostItemManager = anims.BoostItemManager = level.BoostItemManager = boostObj;
			shop.GameArea = level.GameArea = boosts.GameArea = areaObj;
			// The shop's server reference is the game area object, which carries ServerHandler.
			shop.ServerGameObject = areaObj;

			// Labels the player reads.
			area.UIRootObject = ui;
			GameObject hud = Blank("Hud", ui);
			// Starts as seven zeros.
			area.labelGameScore = Label("labelGameScore", hud, "0000000");
			area.labelGameTime = Label("labelGameTime", hud);
			area.labelGameMultiplier = Label("labelGameMultiplier", hud);
			area.labelGameMultiplierGO = area.labelGameMultiplier.gameObject;
			// The multiplier's colour tween reports to the game area and is switched off on the
			// next line, so it does not run until something enables it.
			Add<TweenColor>(area.labelGameMultiplierGO).eventReceiver = areaObj;
			area.labelGameMultiplierGO.GetComponent<TweenColor>().enabled = false;
			area.barGameTime = Blank("barGameTime", hud, false);
			area.barGameTimeSlider = Add<UISlider>(area.barGameTime);
			area.barGameTimeForeground = Blank("barGameTimeForeground", area.barGameTime);
			// The bar foreground's tween is added switched off, like the multiplier's.
			Add<TweenColor>(area.barGameTimeForeground).enabled = false;
			area.labelGameTimeGO = area.labelGameTime.gameObject;
			area.labelCountdown = Blank("labelCountdown", hud, false);
			Label("Label", area.labelCountdown);
			// One pause button serves both the game area and the animations script; it sends
			// pauseClicked to the game area.
			area.btnPause = anims.buttonPause = Button("btnPause", hud, areaObj, "pauseClicked", false);
			Add<UIButton>(area.btnPause);
			area.ingameGemLabel = Label("ingameGemLabel", hud).gameObject;
			area.txtScore = Label("txtScore", hud, "", false).gameObject;
			area.txtScoreBonus = Label("txtScoreBonus", hud, "", false).gameObject;
			area.groupGameplayScoretext = Blank("groupGameplayScoretext", hud);
			area.ingameSpecialModeIcons = Blanks("ingameSpecialModeIcon", 4, hud, false);
			area.amountScoretextObjects = 4;
			area.amountScoretextBonusObjects = 2;

			// The black fades report to the game area; the level-up one to the level.
			anims.PanelBlackTransition = Blank("PanelBlackTransition", ui);
			anims.blackTransition = Overlay("blackTransition", anims.PanelBlackTransition, areaObj);
			// The windows fade panel is shared with the tutorial.
			anims.PanelBlackWindows = tut.PanelBlackWindows = Blank("PanelBlackWindows", ui);
			anims.blackWindows = Overlay("blackWindows", anims.PanelBlackWindows, areaObj);
			anims.PanelBlackPopup = Blank("PanelBlackPopup", ui, false);
			anims.blackPopup = Overlay("blackPopup", anims.PanelBlackPopup, areaObj);
			// The panel above popups is shared by the animations script and the shop; its overlay
			// reports to the game area although the shop holds it.
			anims.PanelBlackAbovePopup = shop.PanelBlackAbovePopup = Blank("PanelBlackAbovePopup", ui, false);
			shop.popupBlack = Overlay("popupBlack", shop.PanelBlackAbovePopup, areaObj);
			level.blackLevelUp = Overlay("blackLevelUp", ui, levelObj, false);

			// The menu panels: results, boosts, pause, buy-more-time, tutorial.
			anims.PanelFirst = Blank("PanelFirst", ui, false);
			anims.buttonNext = Button("btnNext", anims.PanelFirst, areaObj, "nextClicked");
			anims.buttonPlay2 = Button("btnPlay2", anims.PanelFirst, areaObj, "playClicked");
			anims.buttonMissions = Button("btnMissions", anims.PanelFirst, areaObj, "missionsClicked");
			anims.buttonStats = Button("btnStats", anims.PanelFirst, areaObj, "statisticsClicked");
			anims.buttonHome = Button("btnHome", anims.PanelFirst, areaObj, "homeClicked");
			anims.txtGameEndScore = Label("txtGameEndScore", anims.PanelFirst);
			anims.txtGameEndGems = Label("txtGameEndGems", anims.PanelFirst);
			anims.PanelBoosts = Blank("PanelBoosts", ui, false);
			anims.buttonPlay = Button("btnPlay", anims.PanelBoosts, areaObj, "playClicked");
			anims.buttonBack = Button("btnBack", anims.PanelBoosts, areaObj, "backClicked");
			boosts.GroupBoosts = Blank("GroupBoosts", anims.PanelBoosts);
			GameObject boostRow = Blank("boosts", boosts.GroupBoosts);
			// Eight boost buttons; button i sends toggleBoost plus i to the boost object
			// (btnBoost3 sends toggleBoost3), and each gets a BoxCollider and its own labelPrice
			// label.
			for (int i = 1; i <= 8; i++)
			{
				GameObject b = Button("btnBoost" + i, boostRow, boostObj, "toggleBoost" + i);
				Add<BoxCollider>(b);
				Label("labelPrice", b);
			}
			// The three big boost slots send deactivateBoost1 to deactivateBoost3 to the boost
			// object.
			boosts.bigBoost1 = Button("bigBoost1", anims.PanelBoosts, boostObj, "deactivateBoost1");
			boosts.bigBoost2 = Button("bigBoost2", anims.PanelBoosts, boostObj, "deactivateBoost2");
			boosts.bigBoost3 = Button("bigBoost3", anims.PanelBoosts, boostObj, "deactivateBoost3");
			// One price label, starting at 0, held by the boost handler as a GameObject and by the
			// animations script as its UILabel.
			boosts.labelPrice = Label("labelBoostPrice", anims.PanelBoosts, "0").gameObject;
			anims.boostPrice = boosts.labelPrice.GetComponent<UILabel>();
			boosts.boostDescription = Label("boostDescription", anims.PanelBoosts).gameObject;
			anims.PanelPause = Blank("PanelPause", ui, false);
			anims.buttonPauseResume = Button("btnResume", anims.PanelPause, areaObj, "pauseResumeClicked");
			anims.buttonPauseHome = Button("btnPauseHome", anims.PanelPause, areaObj, "pauseMainmenuClicked");
			anims.buttonPauseRestart = Button("btnPauseRestart", anims.PanelPause, areaObj, "pauseRestartClicked");
			anims.popupExit = Blank("popupExit", ui, false);
			Button("button-yes", anims.popupExit, areaObj, "exitYesClicked");
			Button("button-no", anims.popupExit, areaObj, "exitNoClicked");
			anims.PanelBuyMoreTime = shop.PanelBuyMoreTime = Blank("PanelBuyMoreTime", ui, false);
			anims.buttonBuyMoreTime = Add<UIButton>(Button("btnBuyMoreTime", anims.PanelBuyMoreTime, areaObj, "buyExtraTimeClicked"));
			Button("btnCloseBuyMoreTime", anims.PanelBuyMoreTime, areaObj, "closeBuyMoreTimeClicked");
			anims.labelMoreTimePrice = Label("labelMoreTimePrice", anims.PanelBuyMoreTime);
			anims.PanelTutorial = tut.PanelTutorial = Blank("PanelTutorial", ui, false);
			tut.tutorialColliders = Blank("tutorialColliders", anims.PanelTutorial, false);
			// A tap on the full-area collider and the OK button both send tutorialScreenTapped, so
			// the game area handles them alike.
			tut.fullAreaCollider = Button("fullAreaCollider", tut.tutorialColliders, areaObj, "tutorialScreenTapped");
			tut.tutorialMessageWindow = Blank("tutorialMessageWindow", anims.PanelTutorial);
			tut.tutorialButtonOk = Button("tutorialButtonOk", tut.tutorialMessageWindow, areaObj, "tutorialScreenTapped");
			tut.tutorialLabel = Blank("tutorialLabel", tut.tutorialMessageWindow);
			Add<UILocalize>(tut.tutorialLabel);
			Add<UILabel>(tut.tutorialLabel);

			// Gems and level, the level-up popup.
			anims.PanelGemsTopRight = Blank("PanelGemsTopRight", ui);
			anims.txtGems = Label("txtGems", anims.PanelGemsTopRight);
			// The gem counter is one label seen by both the animations script and the shop.
			shop.txtGems = anims.txtGems.gameObject;
			shop.popupNoGems = Blank("popupNoGems", ui, false);
			GameObject noGemsBuy = Blank("btnNoGemsBuy", shop.popupNoGems);
			Add<UIButton>(noGemsBuy);
			// The no-gems buy button is a btnGeneral of type 1; the close button sends
			// closePopupNoGems to the shop.
			shop.popupNoGemsButtonBuy = Add<btnGeneral>(noGemsBuy);
			shop.popupNoGemsButtonBuy.type = 1;
			Button("btnNoGemsClose", shop.popupNoGems, shopObj, "closePopupNoGems");
			// The shop's grid is live from the start (its items wake as they are made).
			anims.PanelShop = Blank("PanelShop", ui);
			shop.shopGrid1 = Blank("shopGrid1", anims.PanelShop);
			shop.shopGrid2 = Blank("shopGrid2", anims.PanelShop);
			// The shop item prefab: a PanelItem whose buttonBuy child carries UIButton and
			// btnGeneral.
			GameObject shopItem = shop.shopItemPrefab = Prefab("shopItem");
			GameObject buy = Add<PanelItem>(shopItem).buttonBuy = Blank("button-buy", shopItem);
			Add<UIButton>(buy);
			Add<btnGeneral>(buy);
			// The level panel, level text, magic-point text and slider are each shared by the
			// animations script and the level manager.
			anims.PanelMagicPointsTopLeft = level.PanelMagicPointsTopLeft = Blank("PanelMagicPointsTopLeft", ui);
			anims.txtCurrentLevel = level.txtCurrentLevel = Label("txtCurrentLevel", anims.PanelMagicPointsTopLeft);
			anims.txtMagicPoints = level.txtMagicPoints = Label("txtMagicPoints", anims.PanelMagicPointsTopLeft);
			anims.SliderMagicPoints = level.SliderMagicPoints = Add<UISlider>(Blank("SliderMagicPoints", anims.PanelMagicPointsTopLeft));
			level.popupLevelUp = Blank("popupLevelUp", ui, false);
			level.txtNewLevel = Label("txtNewLevel", level.popupLevelUp).gameObject;
			Button("btnLevelUpClose", level.popupLevelUp, levelObj, "levelupCloseClicked");

			// The message popup; its yes button is set by the caller.
			anims.popupMessage = shop.popupMessage = Popup(ui, areaObj, shopObj).gameObject;

			// The mission rows (in the missions panel and in the pause panel).
			missions.PanelMissions = anims.PanelMissions = Blank("PanelMissions", ui, false);
			// Three rows, Mission1 to Mission3; for row 2 the skip button is Mission2btnSkip with
			// magictrickIndex 1 (zero-based), and MissionManager's Mission2, Mission2btnSkip,
			// Mission2Checkmark and Mission2Number get the row, the skip button, the checkmark and
			// the number object.
			for (int i = 1; i <= 3; i++)
			{
				GameObject row = Blank("Mission" + i, missions.PanelMissions);
				PanelItem item = Add<PanelItem>(row);
				item.checkmark = Blank("checkmark", row, false);
				GameObject skip = Blank("Mission" + i + "btnSkip", row);
				Add<UIButton>(skip);
				btnGeneral bg = Add<btnGeneral>(skip);
				bg.type = 3;
				bg.magictrickIndex = i - 1;
				// The number and target label hang under the row, not under the skip button,
				// though the button's script holds them.
				bg.MissionNumber = Blank("number", row);
				bg.MissionTxtTarget = Label("txt-target", row);
				// The MissionManager fields are found by name among public fields; a missing one
				// makes GetField return null and SetValue throw.
				typeof(MissionManager).GetField("Mission" + i).SetValue(missions, row);
				typeof(MissionManager).GetField("Mission" + i + "btnSkip").SetValue(missions, skip);
				typeof(MissionManager).GetField("Mission" + i + "Checkmark").SetValue(missions, item.checkmark);
				typeof(MissionManager).GetField("Mission" + i + "Number").SetValue(missions, bg.MissionNumber);
			}
			missions.PanelMissionComplete = Blank("PanelMissionComplete", ui, false);

			// The leaderboard row and the magicians' photos.
			anims.facebookFriendPrefab = Prefab("facebookFriend");
			GameObject fbButton = Blank("button-facebook-friend", anims.facebookFriendPrefab);
			Add<UIButton>(fbButton);
			Add<btnGeneral>(fbButton).buttonCheckmark = Blank("checkmark", fbButton, false);
			// Nine blank 64x64 textures, indices 0 to 8.
			anims.characterProfilePhotos = Enumerable.Range(0, 9).Select(i => new Texture2D(64, 64)).ToArray();
			anims.panelFacebookFriends = Blank("panelFacebookFriends", anims.PanelFirst);
			// The friend list is a draggable panel whose UIGrid child lays out the rows.
			Add<UIDraggablePanel>(anims.panelFacebookFriends);
			anims.gridFacebookFriends = Obj("gridFacebookFriends", anims.panelFacebookFriends);
			Add<UIGrid>(anims.gridFacebookFriends);
			anims.facebookConnectGO = Blank("facebookConnect", anims.PanelFirst);
			anims.facebookConnectGO.tag = "facebookConnectPrompt";

			// The results' and the level-up popup's share buttons, Facebook connect and the replay.
			anims.buttonShareFacebook = SocialButton("btnShareFacebook", anims.PanelFirst, 7);
			anims.buttonShareTwitter = SocialButton("btnShareTwitter", anims.PanelFirst, 8);
			SocialButton("btnShareFacebookLevelUp", level.popupLevelUp, 9);
			SocialButton("btnShareTwitterLevelUp", level.popupLevelUp, 11);
			// Connect and replay are message buttons to the game area, each given a UIButton and
			// kept as a GameObject.
			anims.buttonConnectFacebook = Add<UIButton>(Button("btnConnectFacebook", anims.PanelFirst, areaObj, "facebookConnectClicked")).gameObject;
			anims.buttonGameEndShareEveryplay = Add<UIButton>(Button("btnReplay", anims.PanelFirst, areaObj, "watchReplayClicked")).gameObject;

			// FillBlanks runs once per script, after all the explicit wiring above; the game
			// area's call also names draggedTile and draggedTileScript.
			FillBlanks(area, "draggedTile", "draggedTileScript");
			FillBlanks(anims);
			FillBlanks(tut);
			FillBlanks(shop);
			FillBlanks(missions);
			FillBlanks(level);
			FillBlanks(boosts);
		}

		/// <summary>A social button (btnGeneral of the type) with its checkmark and label.</summary>
		static GameObject SocialButton(string name, GameObject parent, int type)
		{
			GameObject b = Blank(name, parent);
			Add<UIButton>(b);
			btnGeneral bg = Add<btnGeneral>(b);
			bg.type = type;
			// The button is its own click target.
			bg.clickTarget = b;
			bg.buttonCheckmark = Blank("checkmark", b, false);
			bg.buttonLabel = Blank("label", b);
			return b;
		}

		/// <summary>The board as rows of marble types (row 0 at the top), with the screen point of
		/// the top-left cell and the cell size in screen pixels.</summary>
		static IEnumerable<string> Boards_1playerNew()
		{
			// Without a GameArea object in the scene no board is yielded.
			GameObject areaObj = GameObject.Find("GameArea");
			if (areaObj == null) yield break;
			// tileValues is private, so it is read by reflection; its first index is the column
			// and its second the row, as the loops below use it.
			var values = (int[,])typeof(GameAreaSinglePlayer).GetField("tileValues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(areaObj.GetComponent<GameAreaSinglePlayer>());
			// A board whose values are all negative counts as empty and yields nothing; an empty
			// array does too, since All is true on no elements.
			if (values == null || values.Cast<int>().All(v => v < 0)) yield break;
			Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(SpLeft, SpTop, 0));
			var sb = new StringBuilder();
			// The cell size in pixels is SpCell divided by unitsPerPixel: on a 960-pixel-high
			// screen, 40 / 0.5 = 80 px.
			sb.AppendLine("board (top-left cell at screen " + p.x + "," + p.y + ", cell " + SpCell / Camera.main.unitsPerPixel + " px, rows downwards):");
			for (int y = 0; y < values.GetLength(1); y++)
				sb.AppendLine("  " + string.Join(" ", Enumerable.Range(0, values.GetLength(0)).Select(x => values[x, y].ToString().PadLeft(2))));
			yield return sb.ToString();
		}
	}
}
