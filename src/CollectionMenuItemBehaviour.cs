/*
 * A single sticker slot on a collection page. InstantiateNew loads the prefab and sets the ids and
 * the owning collection. Awake finds the child widgets, and Start reads price, sprite names and
 * offset from game data and subscribes to the collection's events. Each enable or event rewrites
 * the count and shows the sticker sprite only while one is owned. Buy charges credits through the
 * backend, stores the new total and calls the collection's OnItemGot so it can check for
 * completion.
 */
using CyteTec.Concurrent;
using CyteTec.Localization;
using BackendEnumV3;
using System.Collections.Generic;
using UnityEngine;

public class CollectionMenuItemBehaviour : MonoBehaviour
{
	UILabel nameLabel;
	UILabel priceLabel;
	UILabel amountLabel;
	UISprite itemSprite;
	UISprite outlineSprite;
	int price;
	CollectionMenuCollectionBehaviour collectionBehaviour;

	/* STATIC METHODS */

	public static GameObject InstantiateNew(int collectionId, CollectionMenuCollectionBehaviour collectionBehaviour, int itemId)
	{
		GameObject go = Instantiate(Resources.Load("CollectionMenu/CollectionMenuItem")) as GameObject;
		CollectionMenuItemBehaviour behaviour = go.GetComponent<CollectionMenuItemBehaviour>();
		// Set right after Instantiate, so Start, which runs later, already has the ids it reads.
		behaviour.itemId = itemId;
		behaviour.collectionId = collectionId;
		behaviour.collectionBehaviour = collectionBehaviour;
		return go;
	}

	/* PROPERTIES */

	public int collectionId
	{get; private set;}

	public int itemId
	{get; private set;}

	/* PUBLIC METHODS */

	public void Init()
	{
		// Runs from OnEnable and again from the page after creation; it relies on labels that
		// Awake found.
		nameLabel.text = Localization.Localize("COMPRAR");
		UpdateAmount();
	}

	/* OVERRIDED METHODS */

	void Awake ()
	{
		nameLabel = transform.FindChild("Button/Label").GetComponent<UILabel>();
		priceLabel = transform.FindChild("Button/Price").GetComponent<UILabel>();
		amountLabel = transform.FindChild("Amount/Label").GetComponent<UILabel>();
		itemSprite = transform.FindChild("Sprite").GetComponent<UISprite>();
		outlineSprite = transform.FindChild("Outline").GetComponent<UISprite>();
	}

	void Start ()
	{
		BackendGameObjectInfo infoItem = GameInfo.instance.GameObjects[itemId];
		price = (int)infoItem["price"];
		priceLabel.text = price.ToString("N0", Localization.instance.CurrentCultureInfo) + " " + '≠';
		
		float x = 0, y = 0;
		// When the value is missing or not a number, TryParse leaves 0, so the sprite keeps its
		// place.
		float.TryParse(infoItem["offsetx"] as string , out x);
		float.TryParse(infoItem["offsety"] as string, out y);
		Vector3 offset = new Vector3(x, y, 0);

		itemSprite.spriteName = infoItem["sprite"] as string;
		// The same offset moves both sprites, keeping outline and sticker aligned.
		itemSprite.transform.localPosition += offset;
		UISpriteUtil.ShrinkSprite(itemSprite);
		
		outlineSprite.spriteName = infoItem["spritelock"] as string;
		outlineSprite.transform.localPosition += offset;
		UISpriteUtil.ShrinkSprite(outlineSprite);

		collectionBehaviour.onCollectionGot += OnCollectionGot;
		collectionBehaviour.onItemAmountUpdate += OnItemAmountUpdate;
	}

	void OnEnable()
	{
		Init();
	}

	/* PRIVATE METHODS */

	void OnCollectionGot(object sender, System.EventArgs args)
	{
		UpdateAmount();
	}

	void OnItemAmountUpdate(object sender, System.EventArgs args)
	{
		UpdateAmount();
	}

	public void UpdateAmount()
	{
		//There can't be less than 0 items
		int amount = Account.instance.GetUserObjectAmount(itemId, 0);
		// The count label is written first, and the sprite shows only when at least one sticker is
		// owned.
		amountLabel.text = amount.ToString();
		
		//Show outline or sprite
		itemSprite.gameObject.SetActive(amount > 0);
	}

	void Buy()
	{
		int chargePrice = price;
		// Credits are checked locally before the backend request.
		if(chargePrice > Account.instance.Credits)
		{
			MessagePopupPredefined.ShowWhenNoToros();
			return;
		}
		WaitingPopUpBehaviour.instance.Show();
		List<int> idsObject = new List<int>();
		idsObject.Add(itemId);
		BackendMethods3.NotifyObjectConsecution3(itemId, ConsecutionMotiveV3.buy, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, 1, (bool result, BackendResponse message)=>
				{
			if(result)
			{
				// The server's total replaces the local amount rather than adding to it.
				int total = (int)message.Response["total"];
				Account.instance.SetUserObjectAmount(itemId, total);
				UpdateAmount();
				GameStats.Instance.Add("stickers", 1f);
				// Called after the new amount is stored, so the completion check sees this sticker
				// as owned.
				collectionBehaviour.OnItemGot(this);
				Account.instance.Credits -= chargePrice;
			}
			else
				MessagePopupPredefined.ShowNeedConnection();
			
			WaitingPopUpBehaviour.instance.Hide();
          }, chargePrice); //OnNotify

	}
}
