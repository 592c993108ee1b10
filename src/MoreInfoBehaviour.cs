using UnityEngine;

/// <summary>
/// Small panel that opens beside a chat line with the writer's name; its button ("ShowProfile")
/// opens the writer's profile.
/// </summary>
public class MoreInfoBehaviour : MonoBehaviour {

	private int userId;

	/// <summary>
	/// Places the panel at position (keeping its own depth), with the user's name in the child
	/// "Name" label when there is one.
	/// </summary>
	public void Show(int userId, string name, Vector3 position) {
		this.userId = userId;
		transform.position = new Vector3(position.x, position.y, transform.position.z);
		Transform nameTransform = transform.Find("Name");
		if(null != nameTransform && null != nameTransform.GetComponent<UILabel>()) {
			nameTransform.GetComponent<UILabel>().text = name;
		}
		gameObject.SetActive(true);
	}

	void ShowProfile() {
		gameObject.SetActive(false);
		FriendProfileBehaviour.Instance.Show(userId);
	}
}
