/*
 * Shop menu script that enables the top bar whenever the shop is shown, with two methods that open
 * the coins or powerups shop menu.
 */
using UnityEngine;

public class ShopBehaviour : MonoBehaviour {

	void Update () {
	
	}

	
	void  Awake ()
	{
	}

	public void OnEnable()
	{
		ToroBarBehaviour.Instance.SetEnable (true);
	}

	void OpenCoinsShop()
	{
		MenuControllerBehaviour.instance.AvanceToMenu ("ShopCoinsMenu", false, null);
	}
	
	void OpenPowerupsShop()
	{
		MenuControllerBehaviour.instance.AvanceToMenu ("ShopPowerupsMenu", false, null);
	}
}
