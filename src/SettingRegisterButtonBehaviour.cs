/*
 * Shows the join button in the top bar only while the user is anonymous, rechecking on every
 * profile update, and opens the create-account menu in MenusScene on click.
 */
using UnityEngine;

public class SettingRegisterButtonBehaviour : MonoBehaviour {

	void Start ()
	{
		Account.instance.onUserProfileUpdated += DeactivateButton;
		DeactivateButton (null, null);
	}

	void OnClick(object sender)
	{
		MenuControllerBehaviour.instance.AvanceToMenuInAnyScene ("MenusScene", "MenuCreateAccount");
		
	}

	void DeactivateButton (object sender, System.EventArgs e)
	{
		ToroBarBehaviour.Instance.UpdateJust (Backend.instance.IsAnonymous (), ToroBarBehaviour.ToroBarChild.btn_join);
	}

	void OnDestroy()
	{
		Account.instance.onUserProfileUpdated -= DeactivateButton;
	}

}
