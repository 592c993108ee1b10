using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class PurchasePackAsset
{
	// private vars
	[SerializeField]
	private string name;
	[SerializeField]
	private int itemCount;
	[SerializeField]
	private List<string> itemList;
	/// <summary>
	/// Editor-only display state; not serialized, so it resets to shown on reload.
	/// </summary>
	private bool showItems = true;

	/// <summary>
	/// itemList is left null here; callers must assign ItemList before adding to it.
	/// </summary>
	public PurchasePackAsset (string name = "Pack Name", int itemCount = 0)
	{
		this.name = name;
		this.itemCount = itemCount;
	}

	// public properties

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
	public string Name
	{
		get { return name; }
		set { name = value; }
	}

    /// <summary>
    /// Gets or sets the number of items in each pack. (a block.)
    /// </summary>
    /// <value>The number of items.</value>
	public int ItemCount
	{
		get { return itemCount; }
		set { itemCount = value; }
	}

    /// <summary>
    /// Gets or sets a value indicating whether or not to show the items in the Unity editor.
    /// </summary>
    /// <value><c>true</c> if show items; otherwise, <c>false</c>.</value>
	public bool ShowItems
	{
		get { return showItems; }
		set { showItems = value; }
	}

    /// <summary>
    /// Gets or sets the item list.
    /// </summary>
    /// <value>The item list.</value>
	public List<string> ItemList
	{
		get { return itemList; }
		set { itemList = value; }
	}
}
