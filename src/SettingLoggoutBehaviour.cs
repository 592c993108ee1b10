/*
 * Handles the logout entry. It is shown only when the user is not connected from the web player,
 * and a click asks for confirmation before logging out and returning to the pre-login menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingLoggoutBehaviour : MonoBehaviour
{
	void  Awake ()
	{
		EnableLoggoutButton();
	}

	void OnClick()
	{
		if(Backend.instance.IsAnonymous())
		{
			// Anonymous users get a warning where Cancel still logs out and Accept leads to
			// account creation instead.
			MessagePopupPredefined.ShowWarningLogout(delegate(MessagePopupActions action) {
				
				if (action == MessagePopupActions.Cancel)
				{
					LogOut();
				}
				else if (action == MessagePopupActions.Accept)
				{
					MenuControllerBehaviour.instance.CreateAccountMenu();
				}
			});
		}
		else
		{
			// Registered users log out only on Accept.
			MessagePopupBehaviour.instance.Show(new MessagePopupConfig(new Dictionary<string, object>()
			{
				{"id", "crying"},
				{"text", "logout_confirmation_text"},
				{"accept", "button_accept"},
				{"cancel", "button_cancel"}
			}), delegate(MessagePopupActions action) {
				
				if (action == MessagePopupActions.Accept)
				{
					LogOut();
				}
			});
		}

	}

	private void LogOut()
	{
		StartGameManagerBehaviour.instance.Logout ();
		MenuControllerBehaviour.instance.PreloginMenu ();
	}

	private void EnableLoggoutButton ()
	{
		SettingsBehaviour settings = GameObjectUtil.GetCompomentInFirstAncestor<SettingsBehaviour>(transform);
		if(settings!=null)
		{
			settings.SetButtonActive(name, !WebUserLogin.instance.isConnectedFromWebPlayer() );
		}
	}
}
