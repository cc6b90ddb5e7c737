/*
 * Keeps one pool of tile objects per tile value and hands tiles out and takes them back by that
 * integer value. The pools are built in Awake from prefabs set in the inspector. getTile picks the
 * pool by value and points the tile's Tile component back at this script. Tile.removeTileComplete
 * later calls returnTile with its own tileType, so each tile goes back to the pool it came from.
 * Awake has to run before either method is called, because the pools are null until then.
 */
using UnityEngine;

public class TilePool : MonoBehaviour {	

	// Set these in inspector 
	public GameObject tile1;
	/// <summary>
	/// Each prefab pairs with the pool of the same number below. Values 1 to 7 are normal tiles and
	/// the rest are special tiles.
	/// </summary>
	public GameObject tile2;
	public GameObject tile3;
	public GameObject tile4;
	public GameObject tile5;
	public GameObject tile6;
	public GameObject tile7;
	public GameObject tile20;
	public GameObject tile30;
	public GameObject tile40;
	public GameObject tile41;
	public GameObject tile50;
	public GameObject tile51;
	public GameObject tile60;
	public GameObject tile61;
	public GameObject tile70;

	// One pool for each different tile you need
	public IPool<GameObject> tile1Pool;
	public IPool<GameObject> tile2Pool;
	public IPool<GameObject> tile3Pool;
	public IPool<GameObject> tile4Pool;
	public IPool<GameObject> tile5Pool;
	public IPool<GameObject> tile6Pool;
	public IPool<GameObject> tile7Pool;
	public IPool<GameObject> tile20Pool;
	public IPool<GameObject> tile30Pool;
	public IPool<GameObject> tile40Pool;
	public IPool<GameObject> tile41Pool;
	public IPool<GameObject> tile50Pool;
	public IPool<GameObject> tile51Pool;
	public IPool<GameObject> tile60Pool;
	public IPool<GameObject> tile61Pool;
	public IPool<GameObject> tile70Pool;

	// how many of this type gameObjects in the pool
	// 10 for every object
	public int objectPoolSize = 10; // normal tiles
	/// <summary>
	/// Passed as the size for each special pool (values 20 to 70), while objectPoolSize is passed
	/// for values 1 to 7.
	/// </summary>
	public int specialPoolSize = 3; // special tiles

	void Awake() {
		tile1Pool = new GameObjectPool(tile1, objectPoolSize);
		tile2Pool = new GameObjectPool(tile2, objectPoolSize);
		tile3Pool = new GameObjectPool(tile3, objectPoolSize);
		tile4Pool = new GameObjectPool(tile4, objectPoolSize);
		tile5Pool = new GameObjectPool(tile5, objectPoolSize);
		tile6Pool = new GameObjectPool(tile6, objectPoolSize);
		tile7Pool = new GameObjectPool(tile7, objectPoolSize);
		tile20Pool = new GameObjectPool(tile20, specialPoolSize);
		tile30Pool = new GameObjectPool(tile30, specialPoolSize);
		tile40Pool = new GameObjectPool(tile40, specialPoolSize);
		tile41Pool = new GameObjectPool(tile41, specialPoolSize);
		tile50Pool = new GameObjectPool(tile50, specialPoolSize);
		tile51Pool = new GameObjectPool(tile51, specialPoolSize);
		tile60Pool = new GameObjectPool(tile60, specialPoolSize);
		tile61Pool = new GameObjectPool(tile61, specialPoolSize);
		// When tile70 is unset, tile70Pool stays null, so value 70 must then never reach getTile
		// or returnTile.
		if (tile70 != null) // faster load without it 
			tile70Pool = new GameObjectPool(tile70, specialPoolSize);
	}

	public GameObject getTile(int tileValue) {
		GameObject go = null;
		// A value with no case leaves go null, and the GetComponent call below then throws a
		// NullReferenceException.
		switch (tileValue) {
		case 1: go = tile1Pool.Get(); break;
		case 2: go = tile2Pool.Get(); break;
		case 3: go = tile3Pool.Get(); break;
		case 4: go = tile4Pool.Get(); break;
		case 5: go = tile5Pool.Get(); break;
		case 6: go = tile6Pool.Get(); break;
		case 7: go = tile7Pool.Get(); break;
		// special tile
		case 20: go = tile20Pool.Get(); break;
        case 30: go = tile30Pool.Get(); break;
        case 40: go = tile40Pool.Get(); break;
        case 41: go = tile41Pool.Get(); break;
        case 50: go = tile50Pool.Get(); break;
        case 51: go = tile51Pool.Get(); break;
        case 60: go = tile60Pool.Get(); break;
        case 61: go = tile61Pool.Get(); break;
		case 70: go = tile70Pool.Get(); break;
		}
		
		// add tilePoolScript. to be able to return to pool from tileScript
		Tile tileScript = go.GetComponent<Tile>();
		// Set on every hand-out so the tile can return itself, since Tile.removeTileComplete calls
		// returnTile through this reference.
		tileScript.tilePoolScript = this;
		return go;
	}
	
	public void returnTile(GameObject tile, int tileValue){
		// A value with no case matches nothing, so the tile stays outside every pool; for example,
		// returnTile(t, 8) does nothing.
		switch (tileValue) {
		case 1: tile1Pool.Return(tile); break;
		case 2: tile2Pool.Return(tile); break;
		case 3: tile3Pool.Return(tile); break;
		case 4: tile4Pool.Return(tile); break;
		case 5: tile5Pool.Return(tile); break;
		case 6: tile6Pool.Return(tile); break;
		case 7: tile7Pool.Return(tile); break;
		// special tile
		case 20: tile20Pool.Return(tile); break;
		case 30: tile30Pool.Return(tile); break;
		case 40: tile40Pool.Return(tile); break;
		case 41: tile41Pool.Return(tile); break;
		case 50: tile50Pool.Return(tile); break;
		case 51: tile51Pool.Return(tile); break;
		case 60: tile60Pool.Return(tile); break;
		case 61: tile61Pool.Return(tile); break;
		case 70: tile70Pool.Return(tile); break;
		}
	}
}
