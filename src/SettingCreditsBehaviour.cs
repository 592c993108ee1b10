/*
 * Opens the credits menu when the settings entry is clicked.
 */
using UnityEngine;

public class SettingCreditsBehaviour : MonoBehaviour
{
	void OnClick()
	{
		MenuControllerBehaviour.instance.AvanceToMenu ("CreditsMenu", false, null);
	}
}
