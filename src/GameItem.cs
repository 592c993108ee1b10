using UnityEngine;

/// <summary>
/// A button that takes the player to a game's shop page.
/// </summary>
public class GameItem : MonoBehaviour {

	public string URL { get; set; }

	void OnClick() {
		if(!string.IsNullOrEmpty(URL)) {
			Application.OpenURL(URL);
		}
	}
}
