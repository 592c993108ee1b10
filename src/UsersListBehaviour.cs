/*
 * Keeps a grid of UserItem entries in step with the users of the current SFS room. Entering a room
 * rebuilds the grid, leaving out the local user. After that, entries are added or removed as users
 * enter or leave, and an entry is refreshed when its user's variables change. Handlers are
 * attached in OnEnable and detached on disable or destroy. Search passes the typed name to Move,
 * which scrolls the panel toward the matching entry.
 */
using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Entities;

/// <summary>
/// This behavior is used to keep the list of online users in sync.
/// 
/// See the prefab called UsersComponent for how to wire this up.
/// </summary>
public class UsersListBehaviour : MonoBehaviour {

	/// <summary>
	/// Set in Awake, which Unity runs before OnEnable subscribes to it.
	/// </summary>
	SFS sfsClient;

	/// <summary>
	/// Cached on first access through the usersGrid property.
	/// </summary>
	private GameObject __usersGrid;

	/// <summary>
	/// Find the grid, so we can add and remove UserItems
	/// </summary>
	GameObject usersGrid
	{
		get
		{
			if(__usersGrid == null)
				__usersGrid = transform.FindChild("UsersGridPanel/UsersGrid").gameObject;

			return __usersGrid;
		}
	}

	void Awake()
	{
		sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
	}

	void OnEnable()
	{	
		sfsClient.onUserEntersRoom += HandleSFS_onUserEntersRoom;
		sfsClient.onUserExitsRoom  += HandleSFS_onUserExitsRoom;
		sfsClient.onUserVariablesUpdated += HandleSFS_onUserVariablesUpdated;
		sfsClient.onEnteredRoom += HandleSFS_onEnteredRoom;
	}

	void HandleSFS_onEnteredRoom (object sender, SFSArgs e)
	{
		RefreshUserList();
	}

	public void ReleaseEventListeners()
	{
		sfsClient.onEnteredRoom -= HandleSFS_onEnteredRoom;
		sfsClient.onUserEntersRoom -= HandleSFS_onUserEntersRoom;
		sfsClient.onUserExitsRoom  -= HandleSFS_onUserExitsRoom;
		sfsClient.onUserVariablesUpdated -= HandleSFS_onUserVariablesUpdated;
	}

	void RefreshUserList()
	{
		// First lets remove all children of the grid
		List<GameObject> destroyList = new List<GameObject>();
		// Children are collected first and then destroyed. Destroy is deferred to the end of the
		// frame, so old entries are still children while new ones are added.
		foreach (Transform child in usersGrid.transform) 
		{
			destroyList.Add(child.gameObject);
		}
		destroyList.ForEach((child) => { Destroy(child); });

		foreach (SFSUser u in sfsClient.room.UserList) 
		{
			// The local user gets no entry.
			if(!u.IsItMe)
				AddUser(u);
		}
	}

	void HandleSFS_onUserEntersRoom(object sender, SFSArgs e)
	{
		Logging.Log("USER ENTERS ROOM", Logging.Level.Log, Logging.Severity.Info);

		SFSUser u = (e.args["user"] as SFSUser);
		AddUser(u);
	}

	void AddUser(SFSUser u)
	{
		// Each entry comes from the Online/UserItem resource and is reset into the grid's local
		// space.
		GameObject go = Instantiate(Resources.Load("Online/UserItem")) as GameObject;

		go.transform.parent = usersGrid.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;

		UserItem item = go.GetComponent<UserItem>();
		item.SetUser(u);
		
		usersGrid.GetComponent<UIGrid>().repositionNow = true;

		// The relative-offset anchor on the grid's parent is disabled each time a user is added.
		usersGrid.transform.parent.GetComponent<UIAnchorRelativeOffsetInPixels>().enabled = false;
	}

	void HandleSFS_onUserExitsRoom(object sender, SFSArgs e)
	{
		SFSUser u = (e.args["user"] as SFSUser);
		RemoveUser(u);
	}

	GameObject FindUserItem(SFSUser u)
	{
		GameObject found = null;
		// Linear scan that returns the first entry whose SFS user Id matches, or null.
		foreach (Transform child in usersGrid.transform) 
		{
			UserItem ui = child.gameObject.GetComponent<UserItem>();
			if(ui.IsUser(u))
			{
				found = child.gameObject;
				break;
			}
		}

		return found;
	}

	void RemoveUser(SFSUser u)
	{
		GameObject go = FindUserItem(u);
		// A user with no entry is ignored.
		if(go != null)
			Destroy(go);
	}

	void HandleSFS_onUserVariablesUpdated (object sender, SFSArgs e)
	{
		SFSUser u = (e.args["sender"] as SFSUser);
		
		// The local user never gets an entry, so its own updates are skipped.
		if(!u.IsItMe)
		{
			GameObject go = FindUserItem(u);
			go.GetComponent<UserItem>().SetUser(u);
		}
	}



	private UIInput __search;
	UIInput search
	{
		get
		{
			if(__search == null)
				__search = gameObject.transform.FindChild("SearchPanel/SearchInput").gameObject.GetComponent<UIInput>();

			return __search;
		}
	}

	private void Search()
	{
		string message = NGUITools.StripSymbols(this.search.text);

		// Runs only if text remains after symbol stripping; the input is cleared only then.
		if (!string.IsNullOrEmpty(message))
		{
			Move(message);
			this.search.text = string.Empty;
		}
	}

	void OnDisable()
	{	
		// Removing a handler that is not subscribed has no effect, so releasing again in OnDestroy
		// is harmless.
		ReleaseEventListeners();
	}

	void OnDestroy()
	{
		ReleaseEventListeners();
	}

	void ShowFriendProfile(GameObject go)
	{
		UserItem ui = go.GetComponent<UserItem>();
		SFSUser u = ui.user;
		// The "id" variable is stored as a string and parsed before opening the profile.
		int id = int.Parse(u.GetVariable("id").GetStringValue());
		FriendProfileBehaviour.Instance.Show(id);
	}

	public void Move(string user)
	{
		// The first entry whose label text equals the name exactly is the one scrolled to.
		for (int i = 0; i < usersGrid.transform.GetChildCount(); i++) 
		{
			string name = usersGrid.transform.GetChild(i).Find("Name").GetComponent<UILabel>().text;
			if(user.Equals(name))
			{
				Transform child = usersGrid.transform.GetChild(i);
				float gridCellHeight = usersGrid.GetComponent<UIGrid>().cellHeight;
				float gridPanelHeight = usersGrid.transform.parent.GetComponent<UIPanel>().clipRange.w;
				// Column 3 of worldToLocalMatrix is the world origin expressed in the panel's
				// local space.
				Vector4 gridPanelPos = usersGrid.transform.parent.worldToLocalMatrix.GetColumn(3);
				Vector4 childPos = child.transform.localPosition;
				float deltaY = gridPanelPos.y - childPos.y;
				// For the last entry the offset is reduced by the clip height minus one cell
				// height. For example, a 400 clip height and an 80 cell height reduce it by 320.
				if (i == usersGrid.transform.GetChildCount() - 1)
				{
					deltaY -= (gridPanelHeight - gridCellHeight);
				}

				Vector3 deltaMove = new Vector3(0, deltaY, 0);
				// MoveRelative shifts the panel by the computed vertical offset.
				usersGrid.transform.parent.GetComponent<UIDraggablePanel>().MoveRelative(deltaMove);
				break;
			}
		}
	}
}
