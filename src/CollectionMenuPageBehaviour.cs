/*
 * A page of sticker slots. InstantiateNew stores the collection and this page's sticker ids. Start
 * then creates one item per id under the page, named from "01_CollectionItem" on, and has the
 * UITable lay them out.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectionMenuPageBehaviour : MonoBehaviour {
	
	UITable table;
	List<int> itemIds;
	CollectionMenuCollectionBehaviour collectionBehaviour;

	/* STATIC METHODS */

	public static GameObject InstantiateNew(int collectionId, CollectionMenuCollectionBehaviour collectionBehaviour, List<int> itemIds)
	{
		GameObject go = Instantiate(Resources.Load("CollectionMenu/CollectionMenuPage")) as GameObject;
		CollectionMenuPageBehaviour behaviour = go.GetComponent<CollectionMenuPageBehaviour>();
		behaviour.collectionId = collectionId;
		behaviour.itemIds = itemIds;
		behaviour.collectionBehaviour = collectionBehaviour;
		return go;
	}
	
	/* PROPERTIES */
	
	public int collectionId
	{get; private set;}

	/* OVERRIDED METHODS */

	// Use this for initialization
	void Awake () 
	{
		table = transform.GetComponent<UITable>();
	}

	// Use this for initialization
	void Start () 
	{
		for(int i = 0; i < itemIds.Count; i++)
		{
			int itemId = itemIds[i];

			GameObject item = CollectionMenuItemBehaviour.InstantiateNew(collectionId, collectionBehaviour, itemId);
			// Awake has already run during Instantiate, so Init can set the item's labels here.
			item.GetComponent<CollectionMenuItemBehaviour>().Init();
			item.transform.parent = transform;
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;
			item.name = string.Format("{0:00}_CollectionItem", i + 1);
		}
		// Requested once all items are children, so the table arranges them together.
		table.repositionNow = true;
	}
}
