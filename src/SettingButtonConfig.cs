using UnityEngine;

// This class is used to store settings button config.

[System.Serializable]
public class SettingButtonConfig
{
	public string Id;
	public bool IsCheck;
	/// <summary>
	/// Name of a component class added to the button at start; empty adds nothing.
	/// </summary>
	public string ComponentClass;
	public string SpriteName;
	public float Width;
	public float Height;
	public int Depth;
	public bool HideWhenClick;
	public SoundConfig SoundChecked;
	public SoundConfig SoundUnchecked;
}
