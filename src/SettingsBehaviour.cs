/*
 * Drives the settings panel. The first instance creates a button for each entry in ButtonsConfig
 * under Options and becomes the shared instance, while later copies destroy themselves. Opening
 * rotates the gear to -180 degrees and tweens Root to the origin; closing turns the gear back to 0
 * and tweens Root to y 809.41, with abierto tracking the current state. Buttons can be shown or
 * hidden by name, after which the grid lays itself out again.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingsBehaviour : MonoBehaviour {

	public static SettingsBehaviour instance;
	public List<SettingButtonConfig> ButtonsConfig;

	private GameObject engranaje;
	private GameObject options;
	private GameObject root;
	private List<GameObject> buttons;

	private bool abierto;

	public SoundConfig toolsShowSound;
	public SoundConfig toolsHideSound;

	void Awake()
	{
		if (instance == null)
		{
			engranaje = GameObject.FindGameObjectWithTag("Engranaje");
			root = transform.FindChild("ClippedPanel/Root").gameObject;
			options = transform.FindChild("ClippedPanel/Root/Options").gameObject;
			
			buttons = new List<GameObject>();
			foreach(SettingButtonConfig config in ButtonsConfig)
			{
				GameObject go = SettingButtonBehaviour.InstantiateNew(options.transform, config);
				buttons.Add( go );
			}
			
			root.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;
			
			instance = this;
		}
		else if (instance != this)
		{
			// A second copy removes its whole object, leaving a single panel.
			Destroy(gameObject);
		}
	}
	
	void OnDisable()
	{
		if (abierto)
		{
			// Closes the panel almost instantly when disabled so it is not left open.
			HideConfig(0.01f, 0.01f);
		}
	}
	
	public void SetButtonActive( string buttonName , bool active )
	{
		// Searches the whole hierarchy by name, which for generated buttons is their config Id; an
		// unknown name does nothing.
		Transform rt = GameObjectUtil.FindChildRecursively(transform, buttonName);
		if (rt!=null)
		{		
			rt.gameObject.SetActive(active);
			Transform options = GameObjectUtil.FindChildRecursively(transform, "Options");
			UIGrid grid = options != null ? options.GetComponent<UIGrid>() : null;
			if(grid!=null)
			{
				grid.repositionNow=true;
			}
		}
	}
	
	public void ClickButton ( bool hide = true )
	{
		if (hide)
		{
			// Buttons whose config has HideWhenClick set close the panel with one-second tweens.
			HideConfig(1f, 1f);
		}
	}
	
	private void ShowHideConfig()
	{
		if (!abierto)
		{
			NGUITools.PlaySound(toolsShowSound.clip, toolsShowSound.volume, toolsShowSound.pitch);
			ShowConfig(1.0f, 1.0f);
			
		}
		else
		{
			NGUITools.PlaySound(toolsHideSound.clip, toolsHideSound.volume, toolsHideSound.pitch);
			HideConfig(1.0f, 1.0f);
		}
	}

	private void ShowConfig (float wheelSpeed, float buttonsSpeed)
	{
		root.transform.FindChild("Options").GetComponent<UIGrid>().repositionNow = true;
		root.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;
		RotateGear(-180, wheelSpeed);
		AdjustButtons(buttonsSpeed);
		abierto = true;
	}

	private void HideConfig (float wheelSpeed, float buttonsSpeed)
	{
		RotateGear(0, wheelSpeed, 0);
		AdjustButtons(buttonsSpeed, 0);
		abierto = false;
	}
	
	private void RotateGear ( float degrees , float wheelSpeed , float? position = null )
	{
		UITweener.Method method = position != null ? UITweener.Method.EaseInOut : UITweener.Method.EaseInOut;
		
		TweenRotation.Begin(engranaje,
		                    wheelSpeed,
		                    Quaternion.Euler(new Vector3(0f, 0f, degrees))
		                    ).method = method;
	}
	
	private void AdjustButtons ( float buttonsSpeed , float? position = null )
	{
		Vector3 to =  new Vector3 ( 0, 809.41f, 0);
		UITweener.Method method = position != null ? UITweener.Method.EaseInOut : UITweener.Method.EaseInOut;
		// Only HideConfig passes a position, so a null position means opening, and Root tweens to
		// the origin.
		if ( position == null)
		{
			to = Vector3.zero;
		}

		TweenPosition.Begin(root , buttonsSpeed , to).method = method;
	}

	public void BackgroundReposition()
	{
		root.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;
	}
}
