using UnityEngine;

public class FxBlast : MonoBehaviour 
{
	/**
	* Set transparency of magicbar fx. 
	*/
	public void updateTransparency(float alpha)
	{
		// RGB stays white so only the alpha changes; 0 is invisible and 1 is opaque.
		GetComponent<tk2dSprite>().color = new Color( 1, 1, 1, alpha);
	}
}
