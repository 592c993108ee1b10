/*
 * On Awake, points the outline stretch at the scene's ClippingBG widget.
 */
using UnityEngine;

public class UserBehaviour : MonoBehaviour {

	//CLIPING
	public UIStretchWithPadding outlineStretch;

	void Awake()
	{
		UIWidget bgWidget = GameObject.Find("ClippingBG").GetComponent<UIWidget>();
		outlineStretch.widgetContainer = bgWidget;
	}
}
