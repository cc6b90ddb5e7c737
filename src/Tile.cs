using UnityEngine;

public class Tile : MonoBehaviour {

	public int tileType;
	public int spriteNormal; // used to track on which sprite is the original
	public int spriteBlackWhite; // used to track on which sprite is the black & white

	public int player;

	public int posX;
	public int posY;
	public Vector3 leftTopCorner = new Vector3(0,0,0);
	public Vector3 rightBottomCorner = new Vector3(0,0,0);

	public bool isAnimating;
	public bool isDeleted;
	public bool isResetting;
	public int fallDirection = 0; // no direction
	public Vector3 fallTarget = new Vector3(0,0,0);

	public TilePool tilePoolScript;
	public ParticleSystem fx;

	/// <summary>
	/// A fall ends once the tile reaches or passes fallTarget on the axis of fallDirection;
	/// direction 0 never ends it, and while isResetting the check is skipped.
	/// </summary>
	void Update() {
		if (isAnimating && !isResetting) {
			// check if it reached target position already and stop animating
			if ( (fallDirection == 1 && transform.localPosition.y >= fallTarget.y) || // falling down
			    (fallDirection == 2 && transform.localPosition.x >= fallTarget.x) || // falling right
			    (fallDirection == 3 && transform.localPosition.y <= fallTarget.y) || // falling up
			    (fallDirection == 4 && transform.localPosition.x <= fallTarget.x) ) { // falling left
				doneAnimating();
			}
		}
	}

	// tile falling
	public void animateTile() {
		isAnimating = true;
		// Touch stays off until doneAnimating turns the collider back on.
		collider.enabled = false; // turnoff touch while animating
	}

	// tile destroyed
	public void deleteTile() {
		isDeleted = true;
		collider.enabled = false;
	}

	//  delete tile after animation
	public void removeTile(bool removeInstantly) {
		isDeleted = true;
		collider.enabled = false;

		// tile dissapears
		if (removeInstantly) {
			transform.localPosition = new Vector3(10000, 10000, 0); // remove it back off screen
			removeTileComplete();
		} else {
			// removeTileComplete runs only when the shrink tween finishes, so the tile goes back
			// to its pool 0.15 seconds later.
			LeanTween.scale(gameObject, new Vector3(0.5f, 0.5f, 1), 0.15f, new object[]{"useEstimatedTime", false, "ease", LeanTweenType.easeInCubic, "onComplete", "removeTileComplete", "onCompleteTarget", gameObject});
		}
	}

	public void enableFX() {
		fx.enableEmission = true;
		fx.Play();
	}

	public void disableFX() {
		fx.enableEmission = false;
		fx.Clear(); // Clears here and on children
		fx.Stop(); // Stops ON ALL children
	}

	// get back tile into the pool
	private void removeTileComplete() {
		// The scale has to be reset here because the shrink tween leaves the tile at half size,
		// and a pooled tile would come back small.
		transform.localScale = new Vector3(1, 1, 1);
		isResetting = false;

		// change the tile sprite back to normal sprite
		switch(tileType) {
		case 20:
		case 50:
		case 60:
		case 70:
			GetComponent<tk2dSpriteAnimator>().Stop();
			GetComponent<tk2dSpriteAnimator>().Play("shine");
			disableFX();
			break;
		case 30:
			GetComponent<tk2dSpriteAnimator>().Stop();
			GetComponent<tk2dSpriteAnimator>().Play("changing");
			disableFX();
			break;
		case 40:
			disableFX();
			break;
		// Types 51 and 61 go back to the sprites of 50 and 60, while the pools stay separate.
		case 51:
			GetComponent<tk2dSprite>().SetSprite("marble50");
			break;
		case 61:
			GetComponent<tk2dSprite>().SetSprite("marble60");
			break;
		// Any other type needs a sprite named "marble" plus its number, so type 4 uses "marble4".
		default:
			GetComponent<tk2dSprite>().SetSprite("marble" + tileType);
			break;
		}
		GetComponent<tk2dSprite>().color = new Color (1,1,1,1); // default color
		GetComponent<tk2dSprite>().scale = new Vector3(1,1,1); // ...and default scale
		// This must stay last, so the tile is fully reset before the pool can hand it out again.
		tilePoolScript.returnTile(gameObject, tileType); // return the tile to TYPEXPool
	}

	// done falling down
	public void doneAnimating() {
		AudioController.Play("tile-drop");
		// Snaps to the exact target, because Update only notices a tile after it has passed
		// fallTarget.
		transform.localPosition = fallTarget;
		fallDirection = 0;
		fallTarget = new Vector3(0,0,0);
		collider.enabled = true;
		isAnimating = false;
		isResetting = false;
	}

}
