using System;
using UnityEngine;

/// <summary>
/// Profile popup of another player, with the nick in the "Nick" label when there is one.
/// RemoveFriend is the remove button's action; OnFriendRemoved tells the friend lists which user was removed.
/// </summary>
public class FriendProfileBehaviour : MonoBehaviour {

	public static FriendProfileBehaviour Instance { get; private set; }

	public event Action<int> OnFriendRemoved;

	private int userId;

	void Awake() {
		Instance = this;
	}

	/// <summary>
	/// Loads the user's info and shows it; nothing is shown if the load fails.
	/// </summary>
	public void Show(int userId) {
		UserInfo info = new UserInfo();
		info.LoadInfo3(userId, GameInfo.instance.GameObjects.GetId("experience_TriviaFun"), Config.instance.CONCRETE_GAME_NAME, "experience_TriviaFun", "achievement", (int)RankingPeriods.weekly, (ok) =>
		{
			if(ok && UserInfo.NO_USERID != info.userId) {
				Show(info);
			}
		});
	}

	public void Show(UserInfo userInfo) {
		userId = userInfo.userId;
		SetLabel("Nick", userInfo.GetValue("username"));
		MenuControllerBehaviour.instance.ShowPopup(gameObject);
	}

	/// <summary>
	/// The remove button's action: ends the friendship on the backend, then removes the friend
	/// here, closes the popup and tells the friend lists.
	/// </summary>
	private void RemoveFriend() {
		int removedId = userId;
		BackendMethods.FriendshipRemove(Account.instance.useridInt, removedId, Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, (ok, response) =>
		{
			if(ok) {
				Account.instance.RemoveFriend(removedId);
				MenuControllerBehaviour.instance.HidePopup();
				if(null != OnFriendRemoved) {
					OnFriendRemoved(removedId);
				}
			}
		});
	}

	private void SetLabel(string path, object value) {
		Transform labelTransform = transform.Find(path);
		UILabel label = null != labelTransform ? labelTransform.GetComponent<UILabel>() : null;
		if(null != label) {
			label.text = null != value ? value.ToString() : string.Empty;
		}
	}
}
