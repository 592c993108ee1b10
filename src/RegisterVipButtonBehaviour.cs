/*
 * Keeps the top bar's VIP button in step with the account. It rechecks on profile updates, on
 * vip_user changes and after each scene load, and shows the button only to registered users who
 * are not VIP. A click opens the VIP popup, or the create-account menu for anonymous users.
 */
using UnityEngine;

public class RegisterVipButtonBehaviour : MonoBehaviour {

	#region Unity functions

	void  Start ()
	{
		Account.instance.onUserProfileUpdated += OnProfileUpdated;
		Account.instance.AddObjectListener ("vip_user", OnVIPChanged);

		// Applies the current state at once rather than waiting for the first event; the arguments
		// are ignored.
		OnVIPChanged (string.Empty, 0, 0);
	}

	void OnLevelWasLoaded()
	{
		OnVIPChanged(string.Empty, 0, 0);
	}

	void OnDestroy()
	{
		Account.instance.RemoveObjectListener ("vip_user", OnVIPChanged);
		Account.instance.onUserProfileUpdated -= OnProfileUpdated;
	}

	#endregion
	#region Listeners

	public void OnVIPChanged( string progId, int befor, int after )
	{
		ProcessVipButton();
	}

	private void OnProfileUpdated(object sender, System.EventArgs e)
	{
		ProcessVipButton ();
	}

	private void ProcessVipButton()
	{
		bool active = Backend.instance.IsAnonymous ()? false : !Account.instance.IsVIP;
		ToroBarBehaviour.Instance.UpdateJust (active, ToroBarBehaviour.ToroBarChild.btn_vip);
	}

	#endregion
	#region On Click

	void OnClick(object sender)
	{
		if (!Backend.instance.IsAnonymous()) 
		{
			MenuControllerBehaviour.instance.ShowPopupByName("VipPopup");
		}
		else
		{
			MenuControllerBehaviour.instance.AvanceToMenuInAnyScene("MenusScene", "MenuCreateAccount");
		}

	}

	#endregion


}
