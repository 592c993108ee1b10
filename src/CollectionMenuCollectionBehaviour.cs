/*
 * Builds one collection of the sticker book. Init reads the collection's name and price from game
 * data and gathers every sticker whose info names this collection. It splits those stickers into
 * page objects under this transform, all hidden. After a sticker is bought, its item calls
 * OnItemGot. When every sticker is owned and the collection is not, it reports the collection to
 * the backend, stores one on the account and raises onCollectionGot. Init must come first, because
 * Load sets the widget references the other methods use.
 */
using CyteTec.Localization;
using BackendEnumV3;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollectionMenuCollectionBehaviour : MonoBehaviour
{
	/* EVENTS */
	public EventHandler onCollectionGot;
	/// <summary>
	/// Raised on each re-enable after Init, so listening items refresh their counts.
	/// </summary>
	public EventHandler onItemAmountUpdate;

	/* CONFIG */
	public int ItemsPerPages;												//Number of items by page
	public SoundConfig collectionCompleteSound;

	bool inited = false;
	/// <summary>
	/// Kept in the order GetIdsByType returns, which decides each sticker's page and its index in
	/// FindItemPage.
	/// </summary>
	List<int> collectionItemsIds;											//Everything inside this collection
	int price;																//Price to unlock this collection
	int collectionId;

	UILabel collectionTitle;
	UILabel collectionTitleOver;
	UILabel priceLabel;
	Transform textureBackground;
	Transform labelCompleteCollection;

	/* OVERRIDED METHODS */

	private void OnEnable ()
	{
		// Before Init the cover texture and collectionId are unset, so nothing is refreshed.
		if(inited)
		{
			UpdateBackgroundTexture();
			if(onItemAmountUpdate != null)
				onItemAmountUpdate(this, EventArgs.Empty);
		}
	}

	/* PROPERTIES */

	public int Pages {
		// Counts every child, the cover included: 10 stickers at 4 per page give 3 pages plus the
		// cover, so 4.
		get {return transform.childCount;}
	}

	/* PUBLIC METHODS */

	public int Init(Vector2[] pagesOffset, int collectionId)
	{		
		if(!inited)
		{
			Load();
			BackendGameObjectInfo infoCollection = GameInfo.instance.GameObjects[collectionId];
			SetTitle(infoCollection["name"].ToString());
			price = (int)infoCollection["price"];
			// Formats with the current culture's group separators, so 1500 becomes "1,500 ≠" in an
			// English culture.
			priceLabel.text = price.ToString("N0", Localization.instance.CurrentCultureInfo) + " " + '≠';
			this.collectionId = collectionId;
		
			//Get items id
			collectionItemsIds = new List<int>();
			foreach(int itemId in GameInfo.instance.GameObjects.GetIdsByType("sticker"))
			{
				BackendGameObjectInfo info = GameInfo.instance.GameObjects[itemId];
				if (info != null)
				{
					Dictionary<string, object> infoProperties = (Dictionary<string, object>)info["info"];
					// The collection id is stored in the sticker's info under any type and is
					// parsed from its text form; non-numeric text throws.
					int infoProperties_IdCollection = int.Parse(infoProperties["idCollection"].ToString());
					if(infoProperties_IdCollection == collectionId)
						collectionItemsIds.Add(itemId);
				}
			}

			//Create pages inside
			for(int i = 0, j = 1; i < collectionItemsIds.Count; i+=ItemsPerPages, j++)
			{
				// The last page takes the stickers left, which may be fewer than ItemsPerPages;
				// ItemsPerPages of zero never advances i.
				GameObject page = CollectionMenuPageBehaviour.InstantiateNew(collectionId, this, collectionItemsIds.GetRange(i, Math.Min(ItemsPerPages, collectionItemsIds.Count - i)));
				// j starts at 1, so pagesOffset needs one entry more than there are pages: 10
				// stickers at 4 per page fill pages 1 to 3 (stickers 0-3, 4-7, 8-9) and read
				// pagesOffset[1] to [3].
				page.name = string.Format("{0:00}_Page", j);
				page.transform.parent = transform;
				page.transform.localScale = Vector3.one;
				page.transform.localPosition = new Vector3(pagesOffset[j].x, pagesOffset[j].y, 0);
			}

			//Despactivate all pages
			for(int i = 0; i < transform.childCount; i++)
			{
				// Hides the cover and every page; the book turns on only the ones on the current
				// side.
				transform.GetChild(i).gameObject.SetActive(false);
			}

			UpdateBackgroundTexture();
			inited = true;
		}
		else
		{
			Logging.Log("Collections only can be inited once, this one was already inited", Logging.Level.Warning);
		}
		
		// Also returned on a repeated call, so the caller's page total stays right.
		return transform.childCount;
	}

	void Load()
	{
		collectionTitle = transform.FindChild("00_Cover/FontBorder/Title").GetComponent<UILabel>();
		collectionTitleOver = transform.FindChild("00_Cover/FontBorder/TitleOver").GetComponent<UILabel>();
		priceLabel = transform.FindChild("00_Cover/Button/Price").GetComponent<UILabel>();
		textureBackground = transform.FindChild("00_Cover/CollectionTextureOn");
	}

	void SetTitle(string title)
	{
		collectionTitle.text = title;
		collectionTitleOver.text = title;
	}

	public void OnItemGot(CollectionMenuItemBehaviour menuItem)
	{
		//Check collection unlocked
		if(Account.instance.GetUserObjectAmount(collectionId) <= 0)
		{
			//Check if all stickers are unblocked
			bool unlockedAll = true;
			foreach(int stickerId in collectionItemsIds)
			{
				// The flag is overwritten each pass and the loop stops at the first sticker not
				// owned; with no stickers it stays true.
				unlockedAll = Account.instance.GetUserObjectAmount(stickerId) > 0;
				if(!unlockedAll)
					break;
			}
			if(unlockedAll)
			{
				BackendMethods3.NotifyObjectConsecution3(collectionId, ConsecutionMotiveV3.got, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, 1, (bool ok, BackendResponse result)=>
				{
					if(ok)
					{
						// The amount is stored before the texture refresh, which reads it.
						Account.instance.SetUserObjectAmount(collectionId, 1);
						UpdateBackgroundTexture();
						CollectionGot();
					}
					else
						MessagePopupPredefined.ShowError(Backend.instance.lastError);
				});
			}
		}
	}

	public int FindItemPage(int itemId)
	{
		int itemIndex = collectionItemsIds.IndexOf(itemId);
		// Page numbers match child indices, since the cover is child 0: index 9 at 4 per page
		// gives 9/4+1 = 3.
		return itemIndex >= 0 ? itemIndex/ItemsPerPages + 1 : -1;
	}

	void UpdateBackgroundTexture()
	{
		bool collectionUnlocked = Account.instance.GetUserObjectAmount(collectionId) > 0;
		textureBackground.gameObject.SetActive(collectionUnlocked);
	}

	/* PRIVATE METHODS */

	void CollectionGot()
	{
		AudioManager.instance.PlaySound(collectionCompleteSound.clip, collectionCompleteSound.volume, collectionCompleteSound.pitch);
		if(onCollectionGot != null)
			onCollectionGot(this, EventArgs.Empty);
	}

	void Buy()
	{
		int chargePrice = price;
		// Credits are checked locally before any request is sent.
		if(chargePrice > Account.instance.Credits)
		{
			MessagePopupPredefined.ShowWhenNoToros();
			return;
		}

		WaitingPopUpBehaviour.instance.Show();
		List<int> prices = new List<int>();
		prices.Add(chargePrice);
		List<int> objectIds = new List<int>();
		objectIds.Add(collectionId);
		// The collection id goes first, followed by all its sticker ids, and one price is sent for
		// the whole set.
		objectIds.AddRange(collectionItemsIds);
		BackendMethods3.NotifyObjectsConsecution3(Account.instance.useridInt, ConsecutionMotiveV3.buy, Config.instance.CONCRETE_GAME_NAME, objectIds,null , prices, (bool result, BackendResponse message)=>
		        {
			if(result)
			{
				List<object> objects = message.Response["objects"] as List<object>;
				foreach(object o in objects)
				{
					Dictionary<string, object> objectTotal = o as Dictionary<string, object>;
				
					if(objectTotal != null)
					{
						// The stat grows once per returned object, the collection's entry
						// included.
						GameStats.Instance.Add("stickers", 1f);
						int total = (int)objectTotal["total"];
						int gameObject_id = (int)objectTotal["id"];
						// A zero total leaves the stored amount unchanged.
						if(total != 0)
						{
							Account.instance.SetUserObjectAmount(gameObject_id, total);
						}
					}
				}
				CollectionGot();
				UpdateBackgroundTexture();
				// Credits are taken locally only after the backend accepts the purchase.
				Account.instance.Credits -= chargePrice;
			}
			else
				MessagePopupPredefined.ShowNeedConnection();
			
			// The waiting popup closes on both success and failure.
			WaitingPopUpBehaviour.instance.Hide();
          });
	
	}
}
