// Stand-in for the NGUI UI toolkit (buttons and checkboxes: UIButton, UIButtonMessage, UIButtonSound, UICheckbox): they react to the OnClick message as the toolkit's input does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button that can be disabled. A disabled button gets no clicks: its collider, when it has one,
/// is switched off.
/// </summary>
public class UIButton : MonoBehaviour
{
	bool mEnabled = true;

	public bool isEnabled
	{
		get
		{
			Collider col = collider;
			if (col != null) return col.enabled;
			return mEnabled;
		}
		set
		{
			mEnabled = value;
			Collider col = collider;
			if (col != null) col.enabled = value;
		}
	}
}

/// <summary>
/// Sends functionName to the target (the object found at objectPath when set, else target, else
/// itself) when clicked, with the button's object as the argument.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string objectPath;
	public string functionName;

	void OnClick ()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;

		GameObject receiver = string.IsNullOrEmpty(objectPath) ? null : GameObject.Find(objectPath);
		if (receiver == null) receiver = target != null ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Plays audioClip when clicked.
/// </summary>
public class UIButtonSound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1f;
	public float pitch = 1f;

	void OnClick ()
	{
		if (enabled) NGUITools.PlaySound(audioClip, volume, pitch);
	}
}

/// <summary>
/// A checkbox, toggled by a click. Checkboxes sharing a radioButtonRoot form one group: checking
/// one unchecks the others, and the checked one cannot be unchecked by a click. A change raises
/// onStateChange, sends functionName to eventReceiver, and plays the checked or unchecked sound;
/// UICheckbox.current is the changing checkbox meanwhile.
/// </summary>
public class UICheckbox : MonoBehaviour
{
	static public UICheckbox current;

	public delegate void OnStateChange (bool state);

	public UISprite checkSprite;
	public bool startsChecked = true;
	public Transform radioButtonRoot;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;

	public AudioClip checkedClip;
	public float checkedVolume = 1f;
	public float checkedPitch = 1f;
	public AudioClip uncheckedClip;
	public float uncheckedVolume = 1f;
	public float uncheckedPitch = 1f;

	bool mChecked = true;
	bool mStarted = false;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			// Once started, a checkbox of a group goes off only when another of the group is checked.
			bool heldOn = mStarted && radioButtonRoot != null;
			if (value || !heldOn) Set(value, true);
		}
	}

	void Awake ()
	{
		if (checkSprite != null) checkSprite.alpha = startsChecked ? 1f : 0f;
	}

	void Start ()
	{
		if (eventReceiver == null) eventReceiver = gameObject;
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked, false);
	}

	void OnClick ()
	{
		if (enabled) isChecked = !isChecked;
	}

	void Set (bool state, bool playSound)
	{
		if (!mStarted)
		{
			mChecked = state;
			startsChecked = state;
			if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
		}
		else if (mChecked != state)
		{
			if (radioButtonRoot != null && state)
			{
				List<UICheckbox> group = new List<UICheckbox>();
				CollectCheckboxes(radioButtonRoot, group);

				for (int i = 0; i < group.Count; ++i)
				{
					UICheckbox cb = group[i];
					if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false, false);
				}
			}

			mChecked = state;
			if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;

			if (playSound)
			{
				if (state) NGUITools.PlaySound(checkedClip, checkedVolume, checkedPitch);
				else NGUITools.PlaySound(uncheckedClip, uncheckedVolume, uncheckedPitch);
			}

			UICheckbox previous = current;
			current = this;

			if (onStateChange != null) onStateChange(mChecked);

			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);

			current = previous;
		}
	}

	static void CollectCheckboxes (Transform root, List<UICheckbox> list)
	{
		UICheckbox cb = root.gameObject.GetComponent<UICheckbox>();
		if (cb != null) list.Add(cb);

		for (int i = 0; i < root.childCount; ++i)
			CollectCheckboxes(root.GetChild(i), list);
	}
}
