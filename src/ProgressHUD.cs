using System;
using CyteTec.Localization;
using UnityEngine;

/// <summary>
/// Loading message over the screen. Its popup is the child "Popup", with the localized message in
/// "Popup/Label"; Show hands the popup back so MenuControllerBehaviour can stack it. onDone runs
/// once, when the HUD is hidden.
/// </summary>
public class ProgressHUD : MonoBehaviour {

	public const string GAMEOBJECT_CONTAINER = "ProgressHUD";

	private static ProgressHUD INSTANCE;
	public static ProgressHUD instance {
		get {
			INSTANCE = SingletoneUnity.Instantiate(INSTANCE, GAMEOBJECT_CONTAINER);
			return INSTANCE;
		}
	}

	private GameObject popup;
	private UILabel label;
	private Action onDone;

	public bool IsVisible {
		get {
			return popup.activeSelf;
		}
	}

	void Awake() {
		if(null != INSTANCE && this != INSTANCE) {
			Destroy(this);
			return;
		}
		INSTANCE = this;
		if(null == transform.parent) {
			DontDestroyOnLoad(gameObject);
		}

		Transform popupTransform = transform.Find("Popup");
		if(null == popupTransform) {
			popup = new GameObject("Popup");
			popup.transform.parent = transform;
			popup.SetActive(false);
		} else {
			popup = popupTransform.gameObject;
		}
		Transform labelTransform = popup.transform.Find("Label");
		label = null != labelTransform ? labelTransform.GetComponent<UILabel>() : null;
	}

	/// <summary>
	/// Shows the message for key; a call while visible replaces the message and onDone.
	/// </summary>
	public GameObject Show(string key, Action onDone) {
		this.onDone = onDone;
		if(null != label) {
			label.text = Localization.Localize(key);
		}
		popup.SetActive(true);
		return popup;
	}

	public void Hide() {
		if(popup.activeSelf) {
			popup.SetActive(false);
		}
		Action lOnDone = onDone;
		onDone = null;
		if(null != lOnDone) {
			lOnDone();
		}
	}
}
