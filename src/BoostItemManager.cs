using System;
using System.Collections.Generic;
using UnityEngine;

// datastructure for boost items
[Serializable]
public class BoostItem  
{
	public int id;
	public int price;
	public int level;
}

// realization of the boost item
public class BoostItemManager : MonoBehaviour 
{
	// collection of boost items
	public List<BoostItem> boostItems = new List<BoostItem>();

	/**
	* Fills the collection of boost items.
	*/
	void Awake () 
	{
		// The list is filled in Awake so BoostItemHandler can read it in Start. Ids must run 1 to
		// 8 in list order, because the handler indexes by id - 1.
		boostItems.Add(new BoostItem {id = 1, price = 1000, level = 3});
		boostItems.Add(new BoostItem {id = 2, price = 1200, level = 3});
		boostItems.Add(new BoostItem {id = 3, price = 1400, level = 4});
		boostItems.Add(new BoostItem {id = 4, price = 1200, level = 4});
		boostItems.Add(new BoostItem {id = 5, price = 1200, level = 6});
		boostItems.Add(new BoostItem {id = 6, price = 1750, level = 6});
		boostItems.Add(new BoostItem {id = 7, price = 1800, level = 8});
		boostItems.Add(new BoostItem {id = 8, price = 2000, level = 8});
	}

	/**
	* Returns the boost item with the passed id or null.
	*/
	public BoostItem getItem(int itemId)
	{
		// This is a linear search by id, returning the first match or null when none exists.
		for (int i = 0; i < boostItems.Count; i++)
		{
			if (boostItems[i].id == itemId) {
				return boostItems[i];
			}
		}

		return null;
	}
}
