using UnityEngine;

/// <summary>
/// The message popup: a localized title and text, an extra line (an error, say), and either the
/// ok button or the yes and no buttons. The yes button sends the method set by setYesButtonAction
/// to its target. Closing after a purchase error reaches the ShopItemManager's messageClosed.
/// </summary>
public class PopupMessage : MonoBehaviour {
	
	public UILocalize txtTitle;
	public UILocalize txtMessage;
	public UILabel txtExtra;
	public GameObject buttonOk;
	public GameObject buttonYes;
	public GameObject buttonNo;
	public GameObject ShopItemManager;
	
	// flags the back key reads
	private bool errorWww = false;
	private bool deletingData = false;
	private bool purchaseError = false;
	
	public void showMessage(string titleKey, string textKey, string extraText, bool yesNo, bool purchaseError) {
		this.purchaseError = purchaseError;
		
		txtTitle.key = titleKey;
		txtTitle.Localize();
		txtMessage.key = textKey;
		txtMessage.Localize();
		txtExtra.text = extraText;
		
		NGUITools.SetActive(buttonOk, !yesNo);
		NGUITools.SetActive(buttonYes, yesNo);
		NGUITools.SetActive(buttonNo, yesNo);
		NGUITools.SetActive(gameObject, true);
	}
	
	public void setYesButtonAction(string method) {
		buttonYes.GetComponent<UIButtonMessage>().functionName = method;
	}
	
	public void setErrorWww(bool value) {
		errorWww = value;
	}
	
	public bool getErrorWww() {
		return errorWww;
	}
	
	public void setDeletingData(bool value) {
		deletingData = value;
	}
	
	public bool getDeletingData() {
		return deletingData;
	}
	
	public void closeClicked() {
		NGUITools.SetActive(gameObject, false);
		errorWww = false;
		deletingData = false;
		
		if (purchaseError) {
			purchaseError = false;
			ShopItemManager.SendMessage("messageClosed");
		}
	}
}
