/*
 * Fills a ranking grid with rows from a backend page or a search result, and turns drags past the
 * list's ends into page changes. A lock guards the loading flag and the set of user ids whose rows
 * are still loading. A page counts as finished once that set empties, which runs the append
 * callback and any deferred Move request. Move scrolls to a listed row or, when the player's own
 * row is missing, asks for the next page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyteTec;
using CyteTec.Containers;

public class getRanking : MonoBehaviour
{
	public static List<object> mEntries = null;
	public int numEntries;
	public float maxImagenWidth;
	public float maxImagenHeight;
	private int totalEntries;
	private UIGrid grid;

	private Action onAppendFinish;

	private object loadingLock;
	private bool loading;
	private HashSet<int> userIdsLoading;

	/// <summary>
	/// Setting this to false also forgets every row still loading, so late finishes from that page
	/// are ignored.
	/// </summary>
	public bool Loading {
		get { lock (loadingLock) {return loading;}}
		private set { lock (loadingLock) {
				loading = value;
				if (!loading) {
					userIdsLoading.Clear();
				}
			}
		}
	}

	/// <summary>
	/// Reset on enable; while it is false, the next append clears the grid first.
	/// </summary>
	private static bool fullLoaded = false;

	private Action onLoadingFinished;

	public int GetTotalEntries() {
		return totalEntries;
	}

	private void Awake() {
		
		userIdsLoading = new HashSet<int>();
		grid = transform.GetComponent<UIGrid>();
		loadingLock = new object();
	
	}
	
	private void Start() {
		transform.parent.GetComponent<UIDraggablePanel>().onDragFinished += onFinished;
	}

	private void OnEnable() {
		fullLoaded = false;
	}

	public void Exit() {
		Loading = false;
	}

	/// <summary>
	/// Claims loading under the lock; if a load is already running, the callback gets false at once
	/// and nothing is requested. fullLoaded is set as soon as the request is issued, before any
	/// response arrives. A failed response releases loading and passes false on.
	/// </summary>
	public void getRankingRange(RankingPeriods period, int fromPos, int toPos, Action<bool> laterCallback = null) {
		bool doAppend = false;
		lock (loadingLock) {
			doAppend = !loading;
			if (doAppend) {
				loading = true;
			}
		}
		if (doAppend) {
			BackendMethods3.GetRanking("experience_TriviaFun", Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, toPos, fromPos, ((int) period).ToString(), (bool b_ok, BackendResponse result) => {
				bool ok = result.Result;
				if (ok) {
					Append((List<object>) result.Response[period.ToString()], () => {
						if (laterCallback != null) laterCallback(ok);});
				} else {
					Loading = false;
					if (laterCallback != null) laterCallback(ok);
				}});
			fullLoaded = true;
		} else if (laterCallback != null) laterCallback(false);
	}

	/// <summary>
	/// Same flow as Append, but each entry carries a UserInfo under "user" and its position and
	/// score under other keys.
	/// </summary>
	public void AppendSearch(List<object> entries, Action onAppendFinish = null) {
		this.onAppendFinish = onAppendFinish;
		if(!fullLoaded)
			Clear();
		if (entries != null && entries.Count > 0) {
			totalEntries = entries.Count;
			Clear();
			for (int i = 0; i < entries.Count; i++) {
				object o = entries[i];
				Dictionary<string, object> dict = o as Dictionary<string, object>;
				
				AddUser((UserInfo) dict["user"], (int) dict["posicion"], (int) dict["puntuacion"]);
			}
			StartCoroutine(WaitForReposition());
		} else {
			totalEntries = -1;
			AppendFinished();
		}
	}
	
	/// <summary>
	/// Null or empty entries set the total to -1 and finish at once. Otherwise the grid is cleared
	/// and rebuilt with one row per entry, and the page finishes when every row has reported back
	/// through OnUserLoadFinish.
	/// </summary>
	private void Append(List<object> entries, Action onAppendFinish = null) {
		this.onAppendFinish = onAppendFinish;
		if(!fullLoaded)
			Clear();

		if (entries != null && entries.Count > 0) {
			totalEntries = entries.Count;
			Clear();
			for (int i = 0; i < entries.Count; i++) {
				object o = entries[i];
				Dictionary<string, object> dict = o as Dictionary<string, object>;
				
				AddUser((int) dict["entityId"], (int) dict["position"], (int) dict["amount"]);
			}
			StartCoroutine(WaitForReposition());
		} else {
			totalEntries = -1;
			AppendFinished();
		}
	}

	private IEnumerator WaitForReposition() {
		yield return new WaitForEndOfFrame();
		gameObject.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// Registers the id before creating the row so that its finish callback finds it; equal ids in
	/// one page count once. Names are zero-padded to eleven digits, so position 42 gives
	/// Entry00000000042.
	/// </summary>
	private void AddUser(int userId, int pos, int points) {
		lock (loadingLock) {
			userIdsLoading.Add(userId);
		}
		GameObject user = RankingUserBehaviour.NewInstance(userId, pos, points, OnUserLoadFinish);
		user.transform.parent = transform;
		user.transform.localPosition = Vector3.zero;
		user.transform.localRotation = Quaternion.identity;
		user.transform.localScale = Vector3.one;
		user.transform.name = string.Format("Entry{0:00000000000}", pos);
	}

	private void AddUser(UserInfo user, int pos, int points) {
		lock (loadingLock) {
			userIdsLoading.Add(user.userId);
		}
		GameObject userObj = RankingUserBehaviour.NewInstance(user, pos, points, OnUserLoadFinish);
		userObj.transform.parent = transform;
		userObj.transform.localPosition = Vector3.zero;
		userObj.transform.localRotation = Quaternion.identity;
		userObj.transform.localScale = Vector3.one;
		userObj.transform.name = string.Format("Entry{0:00000000000}", pos);
	}
	
	/// <summary>
	/// Acts only while idle: a spring heading above the current panel position goes to the previous
	/// page, and one heading below goes to the next.
	/// </summary>
	void onFinished() 
	{ 
		if (!Loading) {
			SpringPanel spring = transform.parent.GetComponent<SpringPanel>();
			if(spring != null && spring.enabled == true) {
				if(spring.target.y > transform.parent.transform.localPosition.y)
					transform.parent.parent.GetComponent<RankingBehaviour>().PreviousPage();
				else if(spring.target.y < transform.parent.transform.localPosition.y)
					transform.parent.parent.GetComponent<RankingBehaviour>().NextPage();
			}
		}
	}

	private void ReleaseTextures() {
	}
	
	public void Clear() {
		foreach (Transform t in transform)
			Destroy(t.gameObject);
		
		gameObject.GetComponent<UIGrid>().repositionNow = true;
		transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();
		TextureCache.instance.FreeCache();
	}
	
	/// <summary>
	/// Matches a row by its Position label or, with toMyPosition, by a Nick equal to the account
	/// name, so every row's Position text must parse as an int. The distance from the panel origin
	/// to the row is then adjusted: with a view of 400 and a cell of 50, the first row adds 150,
	/// the last subtracts 200 and any other row subtracts 25.
	/// </summary>
	public void Move(int pos, bool toMyPosition = false) {
		float gridHeight = grid.cellHeight;
		bool externalSearch = false;
		
		for (int i = 0; i < transform.GetChildCount(); i++) {
			
			int entryPos = int.Parse(transform.GetChild(i).Find("Position").GetComponent<MultiLabel>().text);
			
			string nick = transform.GetChild(i).Find("Nick").GetComponent<UILabel>().text;
			
			if ((pos == entryPos && !toMyPosition) || (toMyPosition && Account.instance.UserName.Equals(nick))) {
				Transform target = transform.GetChild(i);

				// Table height.
				float viewHeight = target.parent.parent.GetComponent<UIPanel>().clipRange.w;

				Vector4 panelPosition = transform.parent.worldToLocalMatrix.GetColumn(3); 

				// Element mid position.
				Vector4 rectPoint = target.transform.localPosition;

				// Final distance from the element mid and the panel mid.
				float distance = panelPosition.y - rectPoint.y;	
				
				// Im the first element in the table.
				if(i == 0)
					distance += viewHeight/2 - gridHeight; 
				//Im the last one in the table
				else if(i+1 == transform.GetChildCount())
					distance -= viewHeight/2; 				
				// Im in the middle of the table
				else
					distance -= gridHeight/2;

				Vector3 v = new Vector3(0, distance, 0);
				transform.parent.GetComponent<UIDraggablePanel>().MoveRelative(v);	
				externalSearch = false;		
				break;
			} 
			else {
				if (toMyPosition) {
					externalSearch = true;
				}
			}
		}
		
		// Load the position externally
		if (externalSearch) {
			// While still loading, the request waits in onLoadingFinished until the page finishes.
			if (loading) {
				onLoadingFinished = () => {
					RankingBehaviour.Instance.GoTo(RankingBehaviour.Instance.FinalEntry + 1, toMyPosition);
				};
			} else {
				RankingBehaviour.Instance.GoTo(RankingBehaviour.Instance.FinalEntry + 1, toMyPosition);
			}
		}
	}
	
	private void OnUserLoadFinish(int userId) {
		lock (loadingLock) {
			// The row whose removal empties the set finishes the page; a row the set no longer
			// holds, from a page abandoned since, finishes nothing.
			if (userIdsLoading.Remove(userId) && userIdsLoading.Count == 0) {
				AppendFinished();
			}
		}
	}

	/// <summary>
	/// Runs the append callback once, clears the loading field directly, then runs any deferred
	/// Move request. From OnUserLoadFinish this runs inside the lock, which the same thread may
	/// re-enter, so a callback that starts another load does not block.
	/// </summary>
	private void AppendFinished() {
		if (onAppendFinish != null) {
			onAppendFinish();
			onAppendFinish = null;
		}
		loading = false;
		if (onLoadingFinished != null) {
			onLoadingFinished();
			onLoadingFinished = null;
		}
	}
}
