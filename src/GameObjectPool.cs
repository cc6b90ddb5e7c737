using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps inactive copies of a prefab. Get hands one out active and makes a new copy when none is
/// left; Return deactivates the object and keeps it for the next Get.
/// </summary>
public class GameObjectPool : IPool<GameObject> {
	
	private GameObject prefab;
	private Stack<GameObject> pooled = new Stack<GameObject>();
	
	public GameObjectPool(GameObject prefab, int size) {
		this.prefab = prefab;
		for (int i = 0; i < size; i++) {
			Return(createCopy());
		}
	}
	
	private GameObject createCopy() {
		return (GameObject)Object.Instantiate(prefab);
	}
	
	public GameObject Get() {
		GameObject go = pooled.Count > 0 ? pooled.Pop() : createCopy();
		go.SetActive(true);
		return go;
	}
	
	public void Return(GameObject objectToPool) {
		objectToPool.SetActive(false);
		// MultiplayerPlayer.deleteVisibleTiles returns some tiles twice; keep one of each.
		if (!pooled.Contains(objectToPool)) pooled.Push(objectToPool);
	}
	
	public void CopyTo(GameObject[] array) {
		pooled.CopyTo(array, 0);
	}
	
	/// <summary>
	/// The objects waiting in the pool, not those handed out.
	/// </summary>
	public int Count {
		get { return pooled.Count; }
	}
}
