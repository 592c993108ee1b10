/*
 * Makes the help entry a link to the game's redirectURL value, storing it under URL in a
 * SerializableDictionary on this object, and hides the entry when no URL is set.
 */
using UnityEngine;

public class SettingHelpBehaviour : MonoBehaviour
{
	private string url;

	// Use this for initialization
	void Awake ()
	{
		url = GameInfo.instance.GetGameValue("redirectURL", null) as string;
		
		SerializableDictionary dictionary = GetComponent<SerializableDictionary>();
		if(null == dictionary)
		{
			gameObject.AddComponent<SerializableDictionary>();
			dictionary = GetComponent<SerializableDictionary>();
		}
		
		dictionary.Dictionary["URL"] = url;
	}
	
	void  OnEnable ()
	{
		// Deactivate if we don't include external URL
		if(string.IsNullOrEmpty(url))
		{
			gameObject.SetActive(false);
		}
	}
	
	void OnClick()
	{
		MenuControllerBehaviour.instance.GoToWebValravo(gameObject);
	}
}
