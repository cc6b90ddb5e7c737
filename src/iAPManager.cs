using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The store catalogue: asks Google billing for the game's products (the gem doubler and the gem
/// packs) and keeps what it answers. The packs are kept in the order of productIds.
/// </summary>
public class iAPManager {
	
	private static iAPManager instance;
	public static iAPManager Instance {
		get {
			if (instance == null) {
				instance = new iAPManager();
			}
			return instance;
		}
	}
	
	private const string GOOGLE_PUBLIC_KEY = "GOOGLE_PLAY_PUBLIC_KEY_PLACEHOLDER";
	private const string GEM_DOUBLER_ID = "com.mysticmarbles.gemdoubler";
	private static string[] productIds = new string[] {
		GEM_DOUBLER_ID,
		"com.mysticmarbles.gempack1",
		"com.mysticmarbles.gempack2",
		"com.mysticmarbles.gempack3",
		"com.mysticmarbles.gempack4"
	};
	
	private bool billingStarted = false;
	private bool downloaded = false;
	private GoogleSkuInfo gemDoubler;
	private GoogleSkuInfo[] gemPacks;
	
	private iAPManager () {
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
	}
	
	public void downloadiAPItems () {
		if (!billingStarted) {
			GoogleIAB.init(GOOGLE_PUBLIC_KEY);
			billingStarted = true;
		}
		GoogleIAB.queryInventory(productIds);
	}
	
	private void queryInventorySucceededEvent (List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
		gemDoubler = null;
		List<GoogleSkuInfo> packs = new List<GoogleSkuInfo>();
		for (int i = 0; i < productIds.Length; i++) {
			GoogleSkuInfo sku = skus.Find(s => s.productId == productIds[i]);
			if (sku == null) {
				continue;
			}
			if (productIds[i] == GEM_DOUBLER_ID) {
				gemDoubler = sku;
			} else {
				packs.Add(sku);
			}
		}
		gemPacks = packs.Count > 0 ? packs.ToArray() : null;
		// Only a catalogue with something in it counts as downloaded, so the shop keeps checking.
		downloaded = getiAPCount() > 0;
	}
	
	private void queryInventoryFailedEvent (string error) {
		Debug.Log("iAP download failed: " + error);
	}
	
	public bool hasDownloaded () {
		return downloaded;
	}
	
	/// <summary>
	/// The doubler is included in the count.
	/// </summary>
	public int getiAPCount () {
		return (gemDoubler != null ? 1 : 0) + (gemPacks != null ? gemPacks.Length : 0);
	}
	
	public GoogleSkuInfo getiAPGemDoubler () {
		return gemDoubler;
	}
	
	public GoogleSkuInfo[] getiAPItems () {
		return gemPacks;
	}
}
