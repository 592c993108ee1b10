/*
 * Keeps a waiting popup's list of SmartFoxServer room users in step with the room. Awake builds
 * one row for each user already in the room, keyed by the integer parsed from that user's "id"
 * string variable, then subscribes to enter, exit and variable-update events, which OnDestroy
 * removes again. Each row shows whether the user's "numCardboards" variable is above zero. Rows
 * sit under the Users Grid, which is told to reposition after each add or removal.
 */
using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Entities;

public class WaitPopupBehaviour : MonoBehaviour {

	/// <summary>
	/// Written with the localized unit into the Timer label on Awake and on every OnEnable; this
	/// class only sets the text and never changes the number.
	/// </summary>
	const int TIME_COUNTDOWN = 10;
	private SFS sfsClient;
	/// <summary>
	/// Awake skips ids that are already present, because the Add in NewUser throws on a duplicate
	/// key.
	/// </summary>
	private Dictionary<int, WaitPopupUserBehaviour> users = new Dictionary<int, WaitPopupUserBehaviour>();

	void Awake()
	{
		sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();

		for (int i = 0; i < sfsClient.room.UserList.Count; i++)
		{
			int id = System.Convert.ToInt32(sfsClient.room.UserList[i].GetVariable("id").GetStringValue());
			if(!users.ContainsKey(id))
			{
				// True only when the variable exists and its value is above zero, so a missing
				// variable or a value of 0 both give false.
				bool hasCardboards = sfsClient.room.UserList[i].ContainsVariable("numCardboards") && sfsClient.room.UserList[i].GetVariable("numCardboards").GetIntValue() > 0 ? true:false;
				NewUser(id, hasCardboards);
			}
		}

		sfsClient.onUserEntersRoom += HandleSFS_onUserEntersRoom;
		sfsClient.onUserExitsRoom += HandleSFS_onUserExitsRoom;
		sfsClient.onUserVariablesUpdated += HandleSFS_onUserVariablesUpdated;

		string time = string.Format("{0} {1}",TIME_COUNTDOWN,CyteTec.Localization.Localization.Localize("SEG"));
		transform.FindChild ("Timer").GetComponent<MultiLabel>().text = time;
	}

	void OnEnable()
	{
		string time = string.Format("{0} {1}",TIME_COUNTDOWN,CyteTec.Localization.Localization.Localize("SEG"));
		transform.FindChild ("Timer").GetComponent<MultiLabel>().text = time;
	}

	void OnDestroy()
	{
		sfsClient.onUserEntersRoom -= HandleSFS_onUserEntersRoom;
		sfsClient.onUserExitsRoom -= HandleSFS_onUserExitsRoom;
		sfsClient.onUserVariablesUpdated -= HandleSFS_onUserVariablesUpdated;
	}

	void HandleSFS_onUserEntersRoom (object sender, SFSArgs e)
	{
		SFSUser user = (e.args["user"] as SFSUser);
		
		int id = System.Convert.ToInt32(user.GetVariable("id").GetStringValue());
		bool hasCardboards = user.ContainsVariable("numCardboards") && user.GetVariable("numCardboards").GetIntValue() > 0 ? true:false;
		NewUser(id, hasCardboards);
	}
	
	void HandleSFS_onUserExitsRoom (object sender, SFSArgs e)
	{
		SFSUser user = (e.args["user"] as SFSUser);
		
		int id = System.Convert.ToInt32(user.GetVariable("id").GetStringValue());
		
		DeleteUser(id);
	}

	void HandleSFS_onUserVariablesUpdated (object sender, SFSArgs e)
	{
		List<string> changedVariables = (List<string>)e.args["changedVars"];
		
		// Updates to other variables are ignored; only a numCardboards change reaches a row.
		if (changedVariables.Exists(var => var == "numCardboards"))
		{
			SFSUser user = (e.args["sender"] as SFSUser);
			int id = System.Convert.ToInt32(user.GetVariable("id").GetStringValue());
			bool hasCardboards = user.ContainsVariable("numCardboards") && user.GetVariable("numCardboards").GetIntValue() > 0 ? true:false;
			UpdateUser(id, hasCardboards);
		}
	}

	public void NewUser(int id, bool state)
	{
		WaitPopupUserBehaviour userInstance = WaitPopupUserBehaviour.NewInstance(id);
		// The local transform is reset after reparenting so the row takes the grid's space at unit
		// scale, and the grid is flagged to lay it out again.
		userInstance.gameObject.transform.parent = transform.FindChild("Clipped Panel/Users Grid");
		transform.FindChild ("Clipped Panel/Users Grid").GetComponent<UIGrid> ().repositionNow = true;
		userInstance.transform.localPosition = Vector3.zero;
		userInstance.transform.localRotation = Quaternion.identity;
		userInstance.transform.localScale = Vector3.one;
		users.Add(id, userInstance);
		userInstance.Init(id, state);
	}

	private void UpdateUser(int id, bool state)
	{
		// The indexer throws KeyNotFoundException if no row exists for this id.
		WaitPopupUserBehaviour user = users[id];
		user.UpdateUser(id, state);
	}

	private void DeleteUser(int id)
	{
		WaitPopupUserBehaviour user = users[id];
		user.DeleteUser();
		users.Remove(id);
		transform.FindChild ("Clipped Panel/Users Grid").GetComponent<UIGrid> ().repositionNow = true;
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}

	void Quit()
	{
		// Reports zero cardboards for the local user before the popup is hidden.
		sfsClient.UpdateUserIntVariable("numCardboards", 0);
		gameObject.SetActive (false);
	}

}
