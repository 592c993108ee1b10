/*
 * Builds one entry of the settings panel from a SettingButtonConfig. InstantiateNew clones the
 * prefab under a parent and assigns the config, Awake caches the background and checkmark sprites,
 * and Start applies the config. Config must be set before Start runs, which InstantiateNew does
 * right after cloning.
 */
using UnityEngine;

public class SettingButtonBehaviour : MonoBehaviour
{
	public SettingButtonConfig Config;

	private UISprite background;
	private UISprite checkmark;
	private UICheckbox checkbox;
	private UIButtonMessage buttonMessage;

	public static GameObject InstantiateNew(Transform parent, SettingButtonConfig config)
	{
		GameObject go = GameObject.Instantiate(Resources.Load("Settings/SettingButton")) as GameObject;
		go.transform.parent = parent;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		SettingButtonBehaviour script = go.GetComponent<SettingButtonBehaviour>();
		script.Config = config;

		return go;
	}

	void Awake()
	{
		Transform bgTransform = transform.FindChild("Background");
		if (bgTransform != null)
		{
			background = bgTransform.gameObject.GetComponent<UISprite>();
		}

		Transform cmTransform = transform.FindChild("Checkmark");
		if (cmTransform != null)
		{
			checkmark= cmTransform.gameObject.GetComponent<UISprite>();
		}

		buttonMessage = GetComponent<UIButtonMessage>();
		checkbox = GetComponent<UICheckbox>();
	}

	void Start()
	{
		// The object is renamed to the config Id, which is the name
		// SettingsBehaviour.SetButtonActive later searches for.
		name = Config.Id;
		if (checkbox != null)
		{
			checkbox.enabled = Config.IsCheck;
			if (Config.IsCheck)
			{
				checkbox.checkedClip = Config.SoundChecked.clip;
				checkbox.checkedVolume = Config.SoundChecked.volume;
				checkbox.checkedPitch = Config.SoundChecked.pitch;
				checkbox.uncheckedClip = Config.SoundUnchecked.clip;
				checkbox.uncheckedVolume = Config.SoundUnchecked.volume;
				checkbox.uncheckedPitch = Config.SoundUnchecked.pitch;
			}
			else
			{
				// Plain buttons lose the checkmark, so only check buttons show one.
				Destroy(checkmark.gameObject);
			}
		}

		if (!string.IsNullOrEmpty(Config.ComponentClass))
		{

			// Attaches the script named in the config by class name; it receives the same click
			// message as this component.
			gameObject.AddComponent(Config.ComponentClass);
		}

		if(background != null)
		{
			background.spriteName = Config.SpriteName;
			background.depth = Config.Depth;
			// Draws the checkmark one layer above the background.
			checkmark.depth = background.depth + 1;
		}
	}

	void OnClick()
	{
		SettingsBehaviour script = GameObject.Find ("0_Settings").GetComponent<SettingsBehaviour> ();
		script.ClickButton(Config.HideWhenClick);
	}
}
