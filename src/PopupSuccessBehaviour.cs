/*
 * Keeps one success popup across scene loads. The first instance caches its "Popup" child and
 * registers itself, later copies destroy themselves, and Show and Hide switch that child on and
 * off.
 */
using UnityEngine;

public class PopupSuccessBehaviour : MonoBehaviour
{
	GameObject popupGameObject;
	
	static PopupSuccessBehaviour _instance = null;

	public static PopupSuccessBehaviour instance
	{
		get
		{
			return _instance;
		}
	}

	private void Awake()
	{
		if(_instance != null && _instance != this)
		{
			Destroy(this.gameObject);
		}
		else
		{
			popupGameObject = transform.FindChild("Popup").gameObject;
			_instance = this;
			
			DontDestroyOnLoad(gameObject);
		}
	}
	
	public void Show() {
		popupGameObject.SetActive(true);
	}
	
	public void Hide() {
		popupGameObject.SetActive(false);
	}
}
