using System;
using UnityEngine;

/// <summary>
/// Modal spinner. Its popup is the child "Popup", shown through MenuControllerBehaviour; the back
/// key leaves it alone because its parent is named "WaitingPopUp". The button "Popup/Cancel Button"
/// shows only when Show is given a cancel action; pressing it hides the spinner and runs the
/// action. Show and Hide may be called any number of times.
/// </summary>
public class WaitingPopUpBehaviour : MonoBehaviour {

	public const string GAMEOBJECT_CONTAINER = "WaitingPopUp";

	private static WaitingPopUpBehaviour INSTANCE;
	public static WaitingPopUpBehaviour instance {
		get {
			INSTANCE = SingletoneUnity.Instantiate(INSTANCE, GAMEOBJECT_CONTAINER);
			return INSTANCE;
		}
	}

	private GameObject popup;
	private GameObject cancelButton;
	private Action onCancel;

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
		Transform cancelTransform = popup.transform.Find("Cancel Button");
		cancelButton = null != cancelTransform ? cancelTransform.gameObject : null;
	}

	/// <summary>
	/// Shows the spinner, or keeps it up; a later call replaces the cancel action.
	/// </summary>
	public void Show(Action onCancel = null) {
		this.onCancel = onCancel;
		if(null != cancelButton) {
			cancelButton.SetActive(null != onCancel);
		}
		if(!popup.activeSelf) {
			if(null != MenuControllerBehaviour.instance) {
				MenuControllerBehaviour.instance.ShowPopup(popup);
			} else {
				popup.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Hides the spinner. The cancel action runs only when cancelled is true, and at most once.
	/// </summary>
	public void Hide(bool cancelled = false) {
		Action lOnCancel = onCancel;
		onCancel = null;
		if(popup.activeSelf) {
			popup.SetActive(false);
		}
		if(cancelled && null != lOnCancel) {
			lOnCancel();
		}
	}

	/// <summary>
	/// Click handler of the cancel button.
	/// </summary>
	void Cancel() {
		Hide(true);
	}
}
