using UnityEngine;

/// <summary>
/// A shop item or a mission panel: the item shown usable or greyed out, and the mission's
/// checkmark.
/// </summary>
public class PanelItem : MonoBehaviour {
	
	// item id corresponding to the shop lists
	public int itemId;
	
	// the item's buy button (with btnGeneral)
	public GameObject buttonBuy;
	
	// the mission's checkmark
	public GameObject checkmark;
	
	public void unlockItem() {
		setItemColor(GlobalVars.COLOR_FULL);
	}
	
	public void lockItem() {
		setItemColor(GlobalVars.COLOR_BUTTONTEXT_DISABLED);
	}
	
	private void setItemColor(Color color) {
		transform.Find("icon").GetComponent<UISprite>().color = color;
		transform.Find("txt-title").GetComponent<UILabel>().color = color;
	}
	
	public void animateShowCheckmark() {
		checkmark.transform.localScale = Vector3.zero;
		NGUITools.SetActive(checkmark, true);
		LeanTween.scale(checkmark, Vector3.one, 0.5f, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeOutBack});
	}
}
