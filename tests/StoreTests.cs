/*
 * Checks shop purchases against a billing class whose purchases fail unless marked paid. The
 * constructor resets it and registers three products; the test buys a gem pack unpaid, then paid,
 * then the doubler, checking gems and purchase flags.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StoreTests : GameTest
	{
		public StoreTests()
		{
			// Reset first so products and paid marks do not carry over from another test.
			GoogleIAB.ResetTestState();
			GoogleIAB.AddProduct("com.mysticmarbles.gemdoubler", "Gem Doubler", 1590000);
			GoogleIAB.AddProduct("com.mysticmarbles.gempack1", "10000 Gems", 990000);
			GoogleIAB.AddProduct("com.mysticmarbles.gempack2", "26000 Gems", 2390000);
		}

		[Fact]
		public void GemPacksAreBoughtOnlyWhenPaidAndTheReceiptIsAccepted()
		{
			Menu();
			Host.Click("MainMenu", "openShop");
			Host.Wait(1f);
			Assert.Contains("shopItem002/txt-title: 10000 Gems", Host.Labels());

			// the billing stand-in answers unpaid: the error popup, no gems
			Host.Click("shopGrid1/shopItem002/button-buy");
			Host.Wait(1f);
			Assert.Contains("popupMessage/txt-title: titleErrorPurchase", Host.Labels());
			Assert.Equal(10000, Saved<int>("generalGems"));
			Host.Click("popupMessage/button-ok");
			Assert.False(Start.Host.Find("ShopItemManager").GetComponent<ShopItemManager>().makingInAppPurchase);

			GoogleIAB.MarkNextPurchasePaid();
			Host.Click("shopGrid1/shopItem002/button-buy");
			Host.Wait(3f);
			// A paid pack adds 10000 gems and saves pur as 1; the doubler saves dblr and adds
			// none.
			Assert.Equal(20000, Saved<int>("generalGems"));
			Assert.Equal(1, Saved<int>("pur"));

			GoogleIAB.MarkNextPurchasePaid();
			Host.Click("shopGrid1/shopItem001/button-buy");
			Host.Wait(3f);
			Assert.Equal(1, Saved<int>("dblr"));
			Assert.Equal(20000, Saved<int>("generalGems"));
			NoErrors();
		}
	}
}
