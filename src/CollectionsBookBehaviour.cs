using BackendEnumV3;
using CyteTec.Concurrent;
using CyteTec.Text;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Treats all collections as one continuous run of pages, shown PagesPerSide at a time as a side of
/// the book.
/// </summary>
public class CollectionsBookBehaviour : MonoBehaviour
{
	public delegate void OnCollectionChange(int collectionIndex);
	public OnCollectionChange onCollectionChange;
	
	public delegate void OnPageChange(int firstIndexPage, int totalPages);
	public OnPageChange onPageChange;

	/* CONFIG */
	public Animation gotCollectionAnimation;
	public Vector2[] PagesOffset;													//Offset local position of each page
	public Vector2 PagesSize;														//Total size of a page
	/// <summary>
	/// Must be above zero: it sizes currentPages and divides side arithmetic.
	/// </summary>
	public int PagesPerSide = 0; 													//Number of pages displayed per side

	List<CollectionMenuCollectionBehaviour> collections;
    int currentCollectionIndex;
    GameObject[] currentPages;
    int currentSideIndex;
    int totalPages;																	//Number of pages in all collections
	
	bool animationPlaying;
	Queue<TaskAction> notificationsQueue;

	/* OVERRIDED METHODS */

	void Awake ()
	{
		collections = new List<CollectionMenuCollectionBehaviour>();
		notificationsQueue = new Queue<TaskAction>();
		//Create collections
		List<int> collectionsId = GameInfo.instance.GameObjects.GetIdsByType("collection") as List<int>;
		currentPages = new GameObject[PagesPerSide];
		totalPages = 0;
		// Only pairs as many children with collection ids as both lists allow; collection i gets
		// the i-th id in GetIdsByType order.
		for(int i = 0, childrenCount = Math.Min(collectionsId.Count, transform.childCount); i < childrenCount; i++)
		{
			Transform collectionTransform = transform.GetChild(i);

			//Initalize all collections before load first
			CollectionMenuCollectionBehaviour collection = collectionTransform.GetComponent<CollectionMenuCollectionBehaviour>();
			// Each collection starts on a side of its own, so its pages count up to whole sides.
			totalPages += (collection.Init(PagesOffset, collectionsId[i]) + PagesPerSide - 1) / PagesPerSide * PagesPerSide;
			collection.onCollectionGot += OnCollectionGot;
			collections.Add(collection);
		}
		
		//First GoTo with true, to init the pages propertlly
		currentCollectionIndex = -1;
		currentSideIndex = -1;
		GoToCollection(0);

		//Animation
		animationPlaying = false;

	}

	/* PUBLIC METHODS */

	public void GoToSide(int sideIndex)
	{
		
		//Despactivate current pages
		if(currentSideIndex != sideIndex)
		{
			// Hides the previous side before picking the new one.
			for(int i = 0; i < PagesPerSide; i++)
			{
				if(null != currentPages[i])
				{
					currentPages[i].SetActive(false);
				}
			}

			//Calculte modulo and find page
			int pageIndex = (totalPages + sideIndex*PagesPerSide) % totalPages;
					
			//Find collection and its page index
			Transform currentCollection = null;
			int pagesCount = 0;
			currentSideIndex = 0;
            
			// Walks collections accumulating pages until pageIndex falls inside one, then makes
			// pageIndex local to that collection and rebuilds currentSideIndex from the side
			// counts before it.
			for(int i = 0; i < transform.childCount; i++)
			{
                int i_ChildCount = transform.GetChild(i).transform.childCount;
                // The last side of a collection may hold fewer pages; the next collection starts
                // on a new side.
                int i_SidePages = (i_ChildCount + PagesPerSide - 1) / PagesPerSide * PagesPerSide;
                pagesCount += i_SidePages;                   
                if(pageIndex < pagesCount)
				{
					currentCollection = transform.GetChild(i).transform;
					pageIndex -= pagesCount - i_SidePages;
					
					//Mostly no acurated when next item does not share page with previous item.
					int modulo = pageIndex / PagesPerSide;
					currentSideIndex += modulo;

					if (onPageChange != null)
						onPageChange(pageIndex, i_ChildCount);

                    if(i != currentCollectionIndex)
					{
						currentCollectionIndex = i;
						if(onCollectionChange != null)
							onCollectionChange(currentCollectionIndex);
					}
					
					break;
				}

                int moduloDiv = i_SidePages / PagesPerSide;
                currentSideIndex += moduloDiv;
            }

			//Activate pages
			if(null != currentCollection)
			{
				// A collection's last side shows only the pages it has left.
				for(int currentPageIndex = pageIndex, i = 0; i < PagesPerSide && currentPageIndex < currentCollection.childCount; i++, currentPageIndex++)
				{
					GameObject currentPage = currentCollection.GetChild(currentPageIndex).gameObject;
					currentPage.SetActive(true);
					currentPages[i] = currentPage;
				}
			}
		}
	}

	/* EVENT METHODS */

	public void OnCollectionGot(object sender, EventArgs args)
	{
		//Get all sticker ids and amounts to increase stickersCollected as this number
		List<string> collectionIds = new List<string>();
		List<int> collectionAmounts = new List<int>();
		bool unlocked = false;
		int collectionQuantity = 0;
		// Builds parallel id and amount lists over every collection for the reward request;
		// collectionQuantity counts owned collections.
		foreach(string collectionProgId in GameInfo.instance.GameObjects.GetProgIdsByType("collection"))
		{
			collectionIds.Add(collectionProgId);
			collectionAmounts.Add(Account.instance.GetUserObjectAmount(collectionProgId));
			if(Account.instance.GetUserObjectAmount(collectionProgId) > 0)
				collectionQuantity ++;
		}
		
		//Increase stickerscollected
		AnimationPlayer animationPlayer = AnimationPlayer.NewInstance();
		animationPlayer.Init(gotCollectionAnimation);
		animationPlayer.onClipEnds += OnGotCollectionAnimationEnds;
		animationPlayer.PlayOnce();
		// The stat rises by at most one per call, and only while owned collections outnumber it.
		if(collectionQuantity > GameStats.Instance.Get("completeCatalogs"))
		{
			GameStats.Instance.Add("completeCatalogs", 1f);
		}
			
		//Ask backend for rewards
		//Add your own params
		ReusableStringTokenizer tokenizer = new ReusableStringTokenizer(null, ",");
		string parametersCollectionIds = tokenizer.toString(collectionIds);
		string parametersCollectionAmounts = tokenizer.toString(collectionAmounts);
		Dictionary<string, string> parameters = new Dictionary<string, string>()
		{
			{"collectionIds", parametersCollectionIds},
			{"collectionAmounts", parametersCollectionAmounts}
		};

		// Redraws the current collection so the new cover texture shows.
		GoToCollection(currentCollectionIndex);

		BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME, RewardSituation.collectionconsecution, Account.instance.useridInt, ConsecutionMotiveV3.gift_receive, Config.instance.BACKEND_ENGINE, Config.instance.COMMUNITY, Config.instance.COMMUNITY, parameters
          , (bool ok, BackendResponse message)=>
          {	if(collectionQuantity == 2 && Account.instance.GetUserObjectAmount("collection3_TriviaFun") <= 0){
				if(ok)
				{
					string description = null;
					string sprite = null;
					List<RewardDealed> rewardsDealed = Account.instance.DealWithRewards((List<object>)message.Response["rewards"], ()=>{
						MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
					});

					foreach(RewardDealed rewardDealed in rewardsDealed)
					{
                        string rewardProgId = rewardDealed.ProgId;
                        BackendGameObjectInfo objInfo = GameInfo.instance.GameObjects[rewardProgId];

						if("collection3_TriviaFun".Equals(rewardProgId)){
							description = objInfo["description"] as string;
							sprite = objInfo["sprite"] as string;
							unlocked = true;
							break;
						}
					}
					if(unlocked){
							// While the completion animation plays, the popup is queued and shown
							// when the clip ends, so it does not overlap it.
							if(animationPlayer.IsPlaying){
							notificationsQueue.Enqueue(new TaskAction(
								(Dictionary<string, object> taskParameters) =>{
									string tempMessage = taskParameters["message"] as string;
									string tempSprite = taskParameters["sprite"] as string;
									ShowOnCollectionUnlockedMessage(tempMessage, tempSprite);
								},
								new Dictionary<string, object>{
									{"message", description},
									{"sprite", sprite}
								}
							));
						}
						else{
							ShowOnCollectionUnlockedMessage(description, sprite);
						}
					}
				}
				else
				{		
					Debug.LogError(message.Error);
				}
          	}});
		
	}

	void OnGotCollectionAnimationEnds(AnimationPlayer animationPlayer)
	{
		animationPlayer.onClipEnds -= OnGotCollectionAnimationEnds;
		// Each completion creates its own AnimationPlayer, destroyed here after one play.
		Destroy(animationPlayer.gameObject);
		
		//Next in line message to show
		if(notificationsQueue.Count > 0)
		{
			TaskAction onCollectionUnlocked = notificationsQueue.Dequeue();
			onCollectionUnlocked.DoWork();
		}
	}

	public void OnAnimationPlaying(bool playing)
	{
		animationPlaying = playing;
	}

	private void ShowOnCollectionUnlockedMessage(string message, string sprite)
	{
		MessagePopupBehaviour.instance.ShowTask("achievements", message, null, "Aceptar",null, sprite, null, true);
	}

	public void NextSide()
	{
		PassSide(1);
	}
	
	public void PreviousSide()
	{
		PassSide(-1);
	}
	
	private void PassSide(int sides)
	{
		GoToSide(currentSideIndex + sides);
	}
	
	public void GoToCollection(int index)
	{
		// Accepts index equal to childCount, one past the last child.
		if(index < 0 || index > transform.childCount)
		{
			Logging.Log(string.Format("Out ouf bounds: {0}", index), Logging.Level.Warning);
			return;
		}
		//First, find index
		int newSideIndex = 0;
		// Side of a collection = sum of the sides of all previous collections, a last side not
		// full included; cover pages are counted too.
		for(int i = 0; i < index; i++)
		{
			newSideIndex += (transform.GetChild(i).childCount + PagesPerSide - 1) / PagesPerSide;		
		}
		GoToSide(newSideIndex);
	}


	public void GoToItem(int itemId)
	{
		int side = 0;
		int pagesBefore = 0;
		foreach(CollectionMenuCollectionBehaviour collection in collections)
		{
			int itemPage = collection.FindItemPage(itemId);
			if(itemPage >= 0)
			{
				// Example with PagesPerSide 2: 6 pages before and page 3 inside gives side 9/2 =
				// 4. An item in no collection leaves side 0.
				side = (pagesBefore + itemPage) / PagesPerSide;
				break;
			}
			pagesBefore += (collection.Pages + PagesPerSide - 1) / PagesPerSide * PagesPerSide;
		}
		GoToSide(side);
	}

}
