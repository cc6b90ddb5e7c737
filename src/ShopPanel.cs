/*
 * Resets the UIDraggablePanel on shopPanel to its start position whenever animMoveReady is called.
 */
using UnityEngine;

public class ShopPanel : MonoBehaviour {

	public int panel;
	public GameObject shopPanel;

	public ShopPanel ()  {

	}

	public void animMoveReady() {
		shopPanel.GetComponent<UIDraggablePanel>().ResetPosition();
	}
}
