/*
 * Ties a checkbox on this object to the audio effects setting, checked when effects are off.
 */
using UnityEngine;

public class FxCheckBox : MonoBehaviour {
	void Start () {
		UICheckbox cb = gameObject.GetComponent<UICheckbox>();
		
		if (cb != null)
		{
			RegisterFxListener(cb);
		}
	}
	
	void RegisterFxListener(UICheckbox cb)
	{
		cb.isChecked = !AudioManager.instance.FxOn;
		cb.onStateChange += AudioManager.instance.UpdateFx;
	}
}
