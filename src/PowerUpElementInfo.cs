using UnityEngine;

/**
 * Clase que gestiona los slots de powers up en el banner
 */
public class PowerUpElementInfo : MonoBehaviour
{
	int ammount;
	int powerUpID;
	int level;
	
	// Labels de la info
	UILabel labelAmmount;

  /**
   * Asigna los valores de la informacion del power up a objetos en el slot
   * @params: Identificador del power up, cantidad y nivel de acceso
   */
  public void Set(int powerId,int amnt,int lvl,float progress)
  {
    // The slot needs a child named "counterNumber" holding a UILabel.
    labelAmmount = this.gameObject.transform.FindChild("counterNumber").GetComponent<UILabel>();
    powerUpID = powerId;
    ammount = amnt;
    level = lvl;

    // Non-VIP players see a locked slot when they have none left or their level is below the
    // power-up's level. VIP players are never locked and only dim while progress is below 1.
    if (!Account.instance.IsVIP)
    {
      if (ammount == 0 || level > Account.instance.level)
      {
        transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = 0.49411765f;
        transform.FindChild("Locker").gameObject.SetActive(true);
      }
      else if (progress < 1)
      {
        transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = 0.49411765f;
      }
      else
        transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = 1f;
    }
    else
    {
      if (progress < 1)
      {
        transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = 0.49411765f;
      }
      else
        transform.FindChild("Background").gameObject.GetComponent<UISprite>().alpha = 1f;
    }

    // The amount always shows at least two digits: 5 shows as "05".
    labelAmmount.text = ammount.ToString("00");
  }

  /**
   * @return Valor del power up
   */
  public int GetPowerUpID()
  {
    return powerUpID;
  }

  /**
   * @return Cantidad del power up
   */
  public int GetAmmount()
  {
    return ammount;
  }

  /**
   * @return Nivel del power up = NVLaccesoPowerUp
   */
  public int GetLevel()
  {
    return level;
  }
}
