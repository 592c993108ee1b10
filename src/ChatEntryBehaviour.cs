/*
 * On wake, makes bodyStretch use the UIWidget of the scene object named ClippingBG as its
 * container, then enables it.
 */
using UnityEngine;

public class ChatEntryBehaviour : MonoBehaviour {

	public UIStretchWithPadding bodyStretch;

	/// <summary>
	/// Awake method
	/// </summary>
	void Awake () {
		UIWidget containerWidget = GameObject.Find("ClippingBG").GetComponent<UIWidget>();
		bodyStretch.widgetContainer = containerWidget;
		bodyStretch.enabled=true;
	}

}
