// Stand-in for the NGUI UI toolkit (buttons and checkboxes: UIButton, UIButtonMessage, UIButtonSound, UICheckbox): they react to the OnClick message as the toolkit's input does; nothing is drawn.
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

	bool mState = false;
	bool mRunning = false;

	/// <summary>
	/// Before Start this is the starting state, and setting it raises nothing.
	/// </summary>
	public bool isChecked
	{
		get { return mRunning ? mState : startsChecked; }
		set
		{
			// Once running, a checkbox of a group goes off only when another of the group comes on.
			if (!mRunning || value || radioButtonRoot == null) Change(value, true);
		}
	}

	// The starting state is announced as a change, without a sound.
	void Start ()
	{
		if (eventReceiver == null) eventReceiver = gameObject;
		mRunning = true;
		mState = !startsChecked;
		Change(startsChecked, false);
	}

	void OnClick ()
	{
		if (enabled) isChecked = !isChecked;
	}

	void Change (bool state, bool withSound)
	{
		if (!mRunning)
		{
			startsChecked = state;
			return;
		}
		if (state == mState) return;

		if (state && radioButtonRoot != null)
		{
			foreach (UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
			{
				if (other != this && other.radioButtonRoot == radioButtonRoot) other.Change(false, false);
			}
		}
		mState = state;

		if (withSound)
		{
			if (state) NGUITools.PlaySound(checkedClip, checkedVolume, checkedPitch);
			else NGUITools.PlaySound(uncheckedClip, uncheckedVolume, uncheckedPitch);
		}

		UICheckbox outer = current;
		current = this;
		if (onStateChange != null) onStateChange(state);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
		current = outer;
	}
}
