using UnityEngine;
using Xunit;

namespace Tests
{
	public class MainMenuTests : GameTest
	{
		[Fact]
		public void MenuShowsProgressOpensPanelsAndLeadsToTheGames()
		{
			Menu();
			Assert.Contains("txtGems: 10000", Host.Labels());
			Assert.Contains("txtCurrentLevel: 1", Host.Labels());
			Assert.Contains("txtMagicPoints: 0", Host.Labels());
			foreach (string[] panel in new[] { new[] { "profileClicked", "PanelStatistics" }, new[] { "settingsClicked", "PanelSettings" }, new[] { "creditsClicked", "PanelCredits" } })
			{
				Host.Click("MainMenu", panel[0]);
				Host.Wait(1f);
				Assert.True(Shown(panel[1]));
				Host.Back();
				Host.Wait(1f);
				Assert.False(Shown(panel[1]));
			}
			Host.Click("MainMenu", "multiplayerClicked");
			Assert.Contains("popupMessage/txt-title: titleMultiplayerNotAvailable", Host.Labels());
			Host.Click("popupMessage/button-yes");
			Assert.False(Shown("popupMessage"));
			Host.Click("MainMenu", "multiplayerClicked");
			Host.Back(); // the back key closes the popup too, and the panels open again
			Assert.False(Shown("popupMessage"));
			Host.Click("MainMenu", "openShop");
			Host.Wait(1f);
			Assert.True(Shown("PanelShop"));
			Host.Back();
			Host.Wait(1f);
			Host.Click("MainMenu", "playClicked");
			Host.Wait(2f);
			Assert.Equal("1playerNew", Host.Scene);
			NoErrors();
		}

		[Fact]
		public void MultiplayerLoadsOnAWideScreen()
		{
			Menu(640, 960);
			Host.Click("MainMenu", "multiplayerClicked");
			Host.Wait(2f);
			Assert.Equal("MultiplayerNew", Host.Scene);
		}

		[Fact]
		public void SettingsAreSavedOnCloseAndDeleteDataStartsAfresh()
		{
			Menu();
			Host.Click("MainMenu", "settingsClicked");
			Host.Wait(1f);
			Host.Command("slide sliderVolumeFX 0.25");
			Host.Command("slide sliderVolumeMusic 0.5");
			Host.Click("checkboxEveryplay");
			Host.Click("MainMenu", "languageNextClicked");
			Host.Back();
			Host.Wait(1f);
			Assert.Equal(0.25f, Saved<float>("generalVolumeFX"));
			Assert.Equal(0.5f, Saved<float>("generalVolumeMusic"));
			Assert.Equal(1, Saved<int>("generalRecord"));
			Assert.Equal("German", Saved<string>("lang"));

			ES2.Save(123, "generalGems");
			Host.Click("MainMenu", "deleteDataClicked");
			Host.Click("popupMessage/button-yes");
			Host.Wait(4f);
			Assert.Equal("intro", Host.Scene);
			Assert.Contains("GroupLanguageSelection/btnGerman: German", Host.Labels());
			Assert.Equal(10000, Saved<int>("generalGems"));
			NoErrors();
		}

		[Fact]
		public void ShopSellsUnlockedItemsForGems()
		{
			Menu();
			Host.Click("MainMenu", "openShop");
			Host.Wait(1f);
			// the store offers nothing here: no gem packs are listed
			Assert.Equal(0, Start.Host.Find("shopGrid1").transform.childCount);
			Assert.Contains("shopItem002/txt-title: shopItem10001", Host.Labels());
			Host.Click("shopGrid2/shopItem002/button-buy");
			Host.Wait(2f);
			Assert.Equal(5000, Saved<int>("generalGems"));
			Assert.Equal(1, Saved<int>("item10001"));
			Assert.Contains("txtGems: 5000", Host.Labels());
			Assert.False(Start.Host.Find("shopGrid2/shopItem002/button-buy").GetComponent<UIButton>().isEnabled);
			NoErrors();
		}

		[Fact]
		public void ItemsAboveThePlayersLevelAreLocked()
		{
			Menu();
			ES2.Save(5, "generalLevel");
			Host.Load("MainMenuNew");
			Host.Click("MainMenu", "openShop");
			Host.Wait(1f);
			// shopItem005 is item 10004 at level 5, shopItem006 item 10005 at level 7
			Assert.True(Start.Host.Find("shopGrid2/shopItem005/button-buy").GetComponent<UIButton>().isEnabled);
			Assert.False(Start.Host.Find("shopGrid2/shopItem006/button-buy").GetComponent<UIButton>().isEnabled);
			Assert.True(Shown("shopGrid2/shopItem006/button-buy/locked"));
			Host.Click("shopGrid2/shopItem006/button-buy");
			Assert.Equal(10000, Saved<int>("generalGems"));
		}

		[Fact]
		public void TooFewGemsOpenThePopupWithTheSmallestPackThatCovers()
		{
			Menu();
			ES2.Save(1000, "generalGems");
			Host.Load("MainMenuNew");
			Host.Click("MainMenu", "openShop");
			Host.Wait(1f);
			Host.Click("shopGrid2/shopItem002/button-buy");
			Assert.True(Shown("popupNoGems"));
			Assert.Contains("popupNoGems/txt-gem-amount: x 10000", Host.Labels());
			Assert.Equal(1000, Saved<int>("generalGems"));
			Host.Back();
			Host.Wait(1f);
			Assert.False(Shown("popupNoGems"));
		}

		[Fact]
		public void TheLoadingIndicatorCyclesItsBarsWhileShown()
		{
			Menu();
			GameObject panel = Start.Host.Find("PanelConnecting");
			panel.SetActive(true);
			Host.Wait(0.6f);
			Assert.True(Shown("PanelConnecting/bar0") && Shown("PanelConnecting/bar1") && !Shown("PanelConnecting/bar2"));
			Host.Wait(1f);
			Assert.False(Shown("PanelConnecting/bar0"));
			Host.Wait(0.3f);
			panel.SetActive(false);
			Assert.False(Start.Host.Find("PanelConnecting/bar0").activeSelf);
		}

		[Fact]
		public void RatingPromptPassesTheAnswersOn()
		{
			Menu();
			Assert.True(Shown("popupRate")); // the plugin prompts by itself in the menu's first frames
			UniRate.Answers.Clear();
			foreach (string answer in new[] { "rateLaterClicked", "rateNoClicked", "rateYesClicked" })
			{
				Assert.True(UniRate.Instance.PromptIfNetworkAvailable());
				Assert.True(Shown("popupRate"));
				Host.Click("MainMenu", answer);
			}
			Assert.Equal(new[] { "remind", "decline", "rate" }, UniRate.Answers);
			// while the store page is open no prompt comes; coming back closes the popup
			Assert.False(UniRate.Instance.PromptIfNetworkAvailable());
			Host.Command("pause");
			Host.Command("resume");
			Assert.False(Shown("popupRate"));
			NoErrors();
		}
	}
}
