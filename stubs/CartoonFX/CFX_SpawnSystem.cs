// Stand-in for Cartoon FX's CFX_SpawnSystem: the next effect object is a fresh copy of the prefab.
using UnityEngine;

public class CFX_SpawnSystem : MonoBehaviour
{
	/// <summary>A live copy of the prefab, active unless activateObject is false.</summary>
	public static GameObject GetNextObject(GameObject sourceObj, bool activateObject = true)
	{
		if (sourceObj == null) return null;
		GameObject copy = Object.Instantiate(sourceObj);
		copy.SetActive(activateObject);
		return copy;
	}
}
