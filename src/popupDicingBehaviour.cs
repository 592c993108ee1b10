using UnityEngine;

/// <summary>
/// The dice popup of the classic game ("PopUpDicingScreen"). ActivePanel shows it when a game
/// starts.
/// </summary>
public class popupDicingBehaviour : MonoBehaviour {

	public static popupDicingBehaviour instance { get; private set; }

	void Awake() {
		instance = this;
	}

	public void ActivePanel() {
		gameObject.SetActive(true);
	}
}
