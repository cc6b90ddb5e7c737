using UnityEngine;
using System;

/// <summary>
/// Lets Unity serialize these public fields, such as for Inspector editing.
/// </summary>
[System.Serializable]

public class Mission{
	public int id;
	public int level;
	public int price;
	public float target;
	public bool showTarget;
}
