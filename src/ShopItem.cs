/*
 * Plain serializable record of one shop entry's fields, with no methods of its own.
 */
using UnityEngine;

[System.Serializable]
public class ShopItem{
	/// <summary>
	/// Starts at -1 unless assigned.
	/// </summary>
	public int id = -1;
	public string productIdiOS;
	public string productIdAndroid;
	public string name;
	public int level;
	public int title;
	public int gemAmount;
	/// <summary>
	/// magicTrick and price also start at -1 unless assigned.
	/// </summary>
	public int magicTrick = -1; 
	public float price = -1; 
	
	public int magician;
	public bool doubler;
	public bool unlockedWithTutorial;
	public int multiplier;
	
}
