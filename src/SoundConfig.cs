using System;
using UnityEngine;

/// <summary>
/// A sound set in the inspector: the clip, its volume and its pitch.
/// </summary>
[Serializable]
public class SoundConfig
{
	public AudioClip clip;
	public float volume = 1f;
	public float pitch = 1f;
}
