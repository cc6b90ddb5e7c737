// Stand-in for NGUI's NGUITools (SetActive, AddChild) and UIRoot (manualHeight, Broadcast to the scene).
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	/// <summary>A copy of the prefab under the parent, at its origin, scale one, on the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public static void Broadcast(string funcName) { Broadcast(funcName, null); }
	/// <summary>Sends the message to every active object of the scene.</summary>
	public static void Broadcast(string funcName, object param)
	{
		foreach (GameObject go in Engine.AllObjects())
			if (go.activeInHierarchy) go.SendMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
	}
}
