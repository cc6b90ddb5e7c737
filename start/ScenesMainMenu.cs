/*
 * Describes the main menu scene as its file would hold it: a UI root, one object carrying
 * MainMenu, ServerHandler and AdScript, and separate objects for the shop, missions and level
 * managers, all wired to one another. Popup and ShopItemPrefab build the shared pieces;
 * Build_MainMenuNew sets the explicit references first and calls FillBlanks last, so only fields
 * still unset get placeholders.
 */
using UnityEngine;
using static Start.SceneBuilder;

namespace Start
{
	public static partial class Scenes
	{
		/// <summary>The message popup, hidden; its yes button reaches the given object.</summary>
		static PopupMessage Popup(GameObject parent, GameObject yesTarget, GameObject shopItemManager)
		{
			// The popup starts inactive; PopupMessage.showMessage activates it and closeClicked
			// hides it again.
			GameObject popup = Blank("popupMessage", parent, false);
			PopupMessage p = Add<PopupMessage>(popup);
			p.ShopItemManager = shopItemManager;
			// The yes button is created with an empty method name; PopupMessage.setYesButtonAction
			// later writes the method into this button's UIButtonMessage.
			p.buttonYes = Button("button-yes", popup, yesTarget, "");
			// Both no and ok send closeClicked to the popup itself, which hides it, clears its
			// flags and, after a purchase error, messages the ShopItemManager object.
			p.buttonNo = Button("button-no", popup, popup, "closeClicked");
			p.buttonOk = Button("button-ok", popup, popup, "closeClicked");
			p.txtTitle = Add<UILocalize>(Blank("txt-title", popup));
			p.txtMessage = Add<UILocalize>(Blank("txt-message", popup));
			p.txtExtra = Add<UILabel>(Blank("txt-extra", popup));
			return p;
		}

		/// <summary>A shop item: its PanelItem and the buy button with btnGeneral.</summary>
		static GameObject ShopItemPrefab()
		{
			GameObject item = Prefab("shopItem");
			PanelItem panel = Add<PanelItem>(item);
			panel.buttonBuy = Blank("button-buy", item);
			Add<UIButton>(panel.buttonBuy);
			Add<btnGeneral>(panel.buttonBuy);
			// Paths beginning with txt are searched under the item, the rest under the buy button,
			// e.g. locked/level/txt-level; txt-title is the label PanelItem.setItemColor
			// recolours.
			foreach (string label in new[] { "txt-title", "price-no-gems/txt-price", "price-with-gems/price/txt-price", "locked/level/txt-level" })
				Add<UILabel>((label.StartsWith("txt") ? item.transform : panel.buttonBuy.transform).Find(label).gameObject);
			return item;
		}

		static void Build_MainMenuNew()
		{
			GameObject uiRoot = Blank("UI Root");
			Add<UIRoot>(uiRoot);

			GameObject menuObject = Obj("MainMenu");
			MainMenu menu = Add<MainMenu>(menuObject);
			// ServerHandler shares the MainMenu object, and the shop's ServerGameObject points at
			// that same object.
			ServerHandler server = Add<ServerHandler>(menuObject);
			Add<AdScript>(menuObject);

			GameObject shopObject = Obj("ShopItemManager");
			ShopItemManager shop = Add<ShopItemManager>(shopObject);
			GameObject missionsObject = Obj("Missions");
			MissionManager missions = Add<MissionManager>(missionsObject);
			GameObject levelObject = Obj("Level");
			LevelManager level = Add<LevelManager>(levelObject);

			menu.UIRootObject = uiRoot;
			menu.Level = levelObject;
			menu.Missions = missionsObject;
			menu.shopItemManager = shopObject;
			// Each overlay's TweenColor reports its end to the MainMenu object.
			menu.blackTransition = Overlay("blackTransition", uiRoot, menuObject, false);
			menu.blackWindows = Overlay("blackWindows", uiRoot, menuObject, false);
			menu.blackPopups = Overlay("blackPopups", uiRoot, menuObject, false);
			menu.PanelShop = Blank("PanelShop", uiRoot, false);
			menu.PanelStatistics = Blank("PanelStatistics", uiRoot, false);
			menu.PanelSettings = Blank("PanelSettings", uiRoot, false);
			menu.PanelCredits = Blank("PanelCredits", uiRoot, false);
			menu.txtSelectedLanguage = Blank("txtSelectedLanguage", menu.PanelSettings);
			Add<UILocalize>(menu.txtSelectedLanguage);
			menu.sliderVolumeFX = Add<UISlider>(Blank("sliderVolumeFX", menu.PanelSettings));
			menu.sliderVolumeMusic = Add<UISlider>(Blank("sliderVolumeMusic", menu.PanelSettings));
			menu.checkboxEveryplay = Add<UICheckbox>(Blank("checkboxEveryplay", menu.PanelSettings));
			menu.checkboxRenewAmulets = Add<UICheckbox>(Blank("checkboxRenewAmulets", menu.PanelSettings));
			// These three fields are assigned through reflection by name, so each string must
			// match a public field of MainMenu.
			foreach (string f in new[] { "txtProfileStats1", "txtProfileStats2", "txtProfileStats3" })
				typeof(MainMenu).GetField(f).SetValue(menu, Blank(f, menu.PanelStatistics));
			menu.txtProfileCurrentLevel = Add<UILabel>(Blank("txtProfileCurrentLevel", menu.PanelStatistics));
			menu.txtProfileCurrentPoints = Add<UILabel>(Blank("txtProfileCurrentPoints", menu.PanelStatistics));
			menu.popupRate = Blank("popupRate", uiRoot, false);
			menu.popupLevelUp = Blank("popupLevelUp", uiRoot, false);
			menu.PanelConnecting = Blank("PanelConnecting", uiRoot, false);
			Loading loading = Add<Loading>(menu.PanelConnecting);
			GameObject[] bars = Blanks("bar", 5, menu.PanelConnecting, false);
			// Loading gets five inactive bars, one per field, in order.
			loading.bar1 = bars[0]; loading.bar2 = bars[1]; loading.bar3 = bars[2]; loading.bar4 = bars[3]; loading.bar5 = bars[4];
			menu.shopItemPrefab = ShopItemPrefab();
			// The popup's yes target is the MainMenu object, and its ShopItemManager is the shop
			// object.
			menu.popupMessage = Popup(uiRoot, menuObject, shopObject).gameObject;

			shop.isMainMenu = true;
			shop.Missions = missionsObject;
			shop.Level = levelObject;
			shop.ServerGameObject = menuObject;
			// The shop reuses the menu's popup and shop-item prefab rather than its own copies.
			shop.popupMessage = menu.popupMessage;
			shop.shopItemPrefab = menu.shopItemPrefab;
			shop.shopGrid1 = Blank("shopGrid1", menu.PanelShop);
			shop.shopGrid2 = Blank("shopGrid2", menu.PanelShop);
			shop.popupNoGems = Blank("popupNoGems", uiRoot, false);
			shop.popupNoGemsLabelGemAmount = Add<UILabel>(Blank("txt-gem-amount", shop.popupNoGems));
			GameObject noGemsBuy = Blank("button-buy", shop.popupNoGems);
			Add<UIButton>(noGemsBuy);
			shop.popupNoGemsButtonBuy = Add<btnGeneral>(noGemsBuy);
			shop.popupNoGemsButtonBuy.type = 1;
			shop.popupNoGemsLabelButtonBuy = Add<UILabel>(Blank("txt-price", noGemsBuy));
			shop.txtGems = Blank("txtGems", uiRoot);
			shop.PanelConnecting = menu.PanelConnecting;
			// Menu and shop hold the same two grid objects.
			menu.shopGrid1 = shop.shopGrid1;
			menu.shopGrid2 = shop.shopGrid2;

			missions.isMainMenu = true;
			missions.shopItemManager = shopObject;
			missions.Level = levelObject;
			missions.PanelMissions = Blank("PanelMissions", uiRoot, false);

			level.shopItemManager = shopObject;
			level.Missions = missionsObject;
			level.popupLevelUp = menu.popupLevelUp;
			level.txtCurrentLevel = Add<UILabel>(Blank("txtCurrentLevel", uiRoot));
			level.txtMagicPoints = Add<UILabel>(Blank("txtMagicPoints", uiRoot));
			level.txtMagicPointsStatistics = Add<UILabel>(Blank("txtMagicPointsStatistics", menu.PanelStatistics));
			level.txtCurrentLevelStatistics = Add<UILabel>(Blank("txtCurrentLevelStatistics", menu.PanelStatistics));

			// FillBlanks runs after all explicit wiring because it skips fields that already hold
			// a value.
			FillBlanks(menu);
			FillBlanks(server);
			FillBlanks(shop);
			FillBlanks(missions);
			// GameArea and BoostItemManager on the LevelManager are left null, as this scene
			// leaves them.
			FillBlanks(level, "GameArea", "BoostItemManager");
		}
	}
}
