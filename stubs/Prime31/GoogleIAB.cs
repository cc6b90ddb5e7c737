// Stand-in for Prime31's Google billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo): sells only the products the start (Servers.SetUpPhone) or a test adds, and
// answers every purchase unpaid (purchaseFailedEvent) unless a test marked the next one paid. A paid purchase raises
// purchaseCompleteAwaitingVerificationEvent with its data (JSON with productId) and a signature,
// and is remembered so the game-server stand-in can ask whether the pair was issued paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public class GoogleSkuInfo
{
	public string productId { get; internal set; }
	public string title { get; internal set; }
	public string price { get; internal set; }
	public long priceAmountMicros { get; internal set; }
}

public class GooglePurchase
{
	public string productId { get; internal set; }
}

public static class GoogleIABManager
{
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void QueryInventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { queryInventorySucceededEvent?.Invoke(p, s); }
	internal static void QueryInventoryFailed(string error) { queryInventoryFailedEvent?.Invoke(error); }
	internal static void PurchaseCompleteAwaitingVerification(string data, string signature) { purchaseCompleteAwaitingVerificationEvent?.Invoke(data, signature); }
	internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	internal static void ConsumePurchaseSucceeded(GooglePurchase p) { consumePurchaseSucceededEvent?.Invoke(p); }
	internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}

public static class GoogleIAB
{
	static readonly object gate = new object();
	static readonly List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static readonly HashSet<(string, string)> issuedPaid = new HashSet<(string, string)>();
	static bool nextPaid, initialized;
	static int orders;

	public static void init(string publicKey) { initialized = true; }

	/// <summary>The stand-in always hands the purchase data and signature out for verification.</summary>
	public static void setAutoVerifySignatures(bool shouldVerify) { }

	/// <summary>Answers with the offered products among skus and the unconsumed purchases of them.</summary>
	public static void queryInventory(string[] skus)
	{
		if (!initialized) { GoogleIABManager.QueryInventoryFailed("Billing not initialized"); return; }
		var s = products.Where(p => skus.Contains(p.productId)).ToList();
		var o = owned.Where(p => skus.Contains(p.productId)).ToList();
		GoogleIABManager.QueryInventorySucceeded(o, s);
	}

	public static void purchaseProduct(string sku)
	{
		bool paid = nextPaid;
		nextPaid = false;
		if (!products.Any(p => p.productId == sku)) { GoogleIABManager.PurchaseFailed("Item unavailable"); return; }
		if (!paid) { GoogleIABManager.PurchaseFailed("User canceled"); return; }
		orders++;
		string data = JsonSerializer.Serialize(new Dictionary<string, object> {
			{ "orderId", "GPA.STANDIN-" + orders }, { "packageName", "com.mysticmarbles" }, { "productId", sku },
			{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 },
			{ "purchaseToken", Guid.NewGuid().ToString("N") } });
		string signature = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
		lock (gate) issuedPaid.Add((data, signature));
		owned.Add(new GooglePurchase { productId = sku });
		GoogleIABManager.PurchaseCompleteAwaitingVerification(data, signature);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p = owned.FirstOrDefault(x => x.productId == sku);
		if (p == null) { GoogleIABManager.ConsumePurchaseFailed("Item not owned"); return; }
		owned.Remove(p);
		GoogleIABManager.ConsumePurchaseSucceeded(p);
	}

	/// <summary>Offers a product, as the store lists it for the start or a test; price in micros
	/// (990000 is 0.99).</summary>
	public static void AddProduct(string productId, string title, long priceAmountMicros)
	{
		products.Add(new GoogleSkuInfo { productId = productId, title = title, priceAmountMicros = priceAmountMicros, price = (priceAmountMicros / 1000000.0).ToString("0.00") });
	}
	// Test hook: only a test's own call makes a purchase paid.

	/// <summary>The next purchase, and only that one, is paid.</summary>
	public static void MarkNextPurchasePaid() { nextPaid = true; }
	/// <summary>Whether this stand-in issued the (purchaseData, signature) pair for a paid purchase.</summary>
	public static bool WasIssuedPaid(string purchaseData, string signature)
	{
		lock (gate) return issuedPaid.Contains((purchaseData, signature));
	}
	/// <summary>Offers nothing again and forgets the purchases.</summary>
	public static void ResetTestState()
	{
		products.Clear(); owned.Clear(); nextPaid = false;
		lock (gate) issuedPaid.Clear();
	}
}
