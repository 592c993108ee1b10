using UnityEngine;

/// <summary>
/// Small panel that opens beside a chat line with the writer's name.
/// </summary>
public class MoreInfoBehaviour : MonoBehaviour {

	/// <summary>
	/// Places the panel at position (keeping its own depth), with the user's name in the child
	/// "Name" label when there is one.
	/// </summary>
	public void Show(int userId, string name, Vector3 position) {
		transform.position = new Vector3(position.x, position.y, transform.position.z);
		Transform nameTransform = transform.Find("Name");
		if(null != nameTransform && null != nameTransform.GetComponent<UILabel>()) {
			nameTransform.GetComponent<UILabel>().text = name;
		}
		gameObject.SetActive(true);
	}
}
