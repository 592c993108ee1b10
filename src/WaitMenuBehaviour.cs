/*
 * On enable, hides the HUD miniprofile and settings and shows the back button.
 */
using UnityEngine;

public class WaitMenuBehaviour : MonoBehaviour {
	void OnEnable()
	{
		HUDBehaviour.instance.SetMiniprofileActive(false);
		HUDBehaviour.instance.SetSettingsActive(false);
		HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, true);
	}
}
