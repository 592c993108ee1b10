/*
 * Shows the convert-account settings entry only while Backend.IsTotal is false, rechecking on each
 * profile update, and opens the create-account menu on click.
 */
using UnityEngine;

public class SettingConvertBehaviour : MonoBehaviour 
{
	void Awake()
	{
		Account.instance.onUserProfileUpdated +=  EnableButton;
	}
	
	void OnDestroy()
	{
		Account.instance.onUserProfileUpdated -=  EnableButton;
	}

	private void EnableButton (object sender, System.EventArgs e)
	{
		// The entry is looked up by this object's own name in the nearest SettingsBehaviour
		// ancestor.
		SettingsBehaviour settings = GameObjectUtil.GetCompomentInFirstAncestor<SettingsBehaviour>(transform);
		settings.SetButtonActive(name, !Backend.instance.IsTotal());
	}
	
	void OnClick()
	{
		// Open Create Account Menu
		MenuControllerBehaviour.instance.AvanceToMenu ("MenuCreateAccount", false, null);
	}
}
