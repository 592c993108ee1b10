/*
 * Toggles configBtns: ShowHideConfig activates it when it is inactive in the hierarchy and
 * deactivates it otherwise.
 */
using UnityEngine;

public class ConfigMenuBehaviour : MonoBehaviour {

    public GameObject configBtns; 
	void Start () {
	
	}
	
	void Update () {
	
	}

    private void ShowHideConfig()
    {
        if (!configBtns.gameObject.activeInHierarchy)
        {
            configBtns.gameObject.SetActive(true);
        }else
        {
            configBtns.gameObject.SetActive(false);
        }
    }
}
