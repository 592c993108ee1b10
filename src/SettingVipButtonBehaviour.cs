/*
 * Shows the VIP entry in settings only for registered non-VIP users, rechecking when vip_user
 * changes or a login happens. After each change it asks SettingsBehaviour to re-stretch the panel
 * background.
 */
using UnityEngine;

public class SettingVipButtonBehaviour : MonoBehaviour {

	void  Start ()
	{
		Account.instance.AddObjectListener ("vip_user", OnVIPChanged);
		Account.onLoggedIn += OnVIPChanged;
		
		UpdateButtonStatus ();
	}

	void OnDestroy()
	{
		Account.instance.RemoveObjectListener ("vip_user", OnVIPChanged);
		Account.onLoggedIn -= OnVIPChanged;
	}

	public void OnVIPChanged( string progId, int befor, int after )
	{
		UpdateButtonStatus();
	}
	
	/// <summary>
	/// Overload matching the signature of the onLoggedIn event.
	/// </summary>
	public void OnVIPChanged( object sender, System.EventArgs e )
	{
		UpdateButtonStatus();
	}

	void OnClick(object sender)
	{
		MenuControllerBehaviour.instance.ShowPopupByName("VipPopup");
	}

	void UpdateButtonStatus()
	{
		bool isAnonymous = Backend.instance.IsAnonymous();
		bool show = (!isAnonymous && !Account.instance.IsVIP);
		gameObject.SetActive(show);

		SettingsBehaviour.instance.BackgroundReposition ();

	}
}
