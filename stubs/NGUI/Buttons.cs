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
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
		OnDoubleClick,
	}

	public GameObject target;
	public string objectPath;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if (( isOver && trigger == Trigger.OnMouseOver) ||
				(!isOver && trigger == Trigger.OnMouseOut)) Send();
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if (( isPressed && trigger == Trigger.OnPress) ||
				(!isPressed && trigger == Trigger.OnRelease)) Send();
		}
	}

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick) Send();
	}

	void OnDoubleClick ()
	{
		if (enabled && trigger == Trigger.OnDoubleClick) Send();
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName)) return;

		GameObject receiver = null;
		if (!string.IsNullOrEmpty(objectPath)) receiver = GameObject.Find(objectPath);
		if (receiver == null) receiver = target;
		if (receiver == null) receiver = gameObject;

		if (includeChildren)
		{
			List<Transform> all = new List<Transform>();
			Collect(receiver.transform, all);

			for (int i = 0; i < all.Count; ++i)
				all[i].gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	static void Collect (Transform t, List<Transform> list)
	{
		list.Add(t);
		for (int i = 0; i < t.childCount; ++i) Collect(t.GetChild(i), list);
	}
}

/// <summary>
/// Plays audioClip when clicked.
/// </summary>
public class UIButtonSound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	void OnHover (bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut)))
			NGUITools.PlaySound(audioClip, volume, pitch);
	}

	void OnPress (bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)))
			NGUITools.PlaySound(audioClip, volume, pitch);
	}

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick)
			NGUITools.PlaySound(audioClip, volume, pitch);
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
	public bool optionCanBeNone = false;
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
		set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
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

	void Set (bool state)
	{
		Set(state, true);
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
