// Stand-in for the NGUI UI toolkit (NGUITools, NGUIMath): helpers over the engine stand-in; no rendering, sounds only as AudioSource state.
using UnityEngine;

/// <summary>
/// The toolkit's helper functions that the game calls.
/// </summary>
static public class NGUITools
{
	static AudioSource mSource;
	static bool mLoaded = false;
	static float mGlobalVolume = 1f;

	/// <summary>
	/// Volume used by the toolkit's sounds, kept in PlayerPrefs under "Sound" as the toolkit does.
	/// </summary>
	static public float soundVolume
	{
		get
		{
			if (!mLoaded)
			{
				mLoaded = true;
				mGlobalVolume = PlayerPrefs.GetFloat("Sound", 1f);
			}
			return mGlobalVolume;
		}
		set
		{
			if (mGlobalVolume != value)
			{
				mLoaded = true;
				mGlobalVolume = value;
				PlayerPrefs.SetFloat("Sound", value);
			}
		}
	}

	static public AudioSource PlaySound (AudioClip clip) { return PlaySound(clip, 1f, 1f); }

	/// <summary>
	/// Plays the clip once on the audio source of the main camera (or of a sound object made for it)
	/// and returns that source; null when there is no clip or the volume is too low to hear.
	/// </summary>
	static public AudioSource PlaySound (AudioClip clip, float volume, float pitch)
	{
		volume *= soundVolume;

		if (clip != null && volume > 0.01f)
		{
			if (mSource == null)
			{
				Camera cam = Camera.main;
				GameObject go = cam != null ? cam.gameObject : new GameObject("NGUI Sound");
				mSource = go.GetComponent<AudioSource>();
				if (mSource == null) mSource = go.AddComponent<AudioSource>();
			}
			mSource.pitch = pitch;
			mSource.PlayOneShot(clip, volume);
			return mSource;
		}
		return null;
	}

	/// <summary>
	/// Nothing is culled here, so the main camera (or else the first camera found) draws every layer.
	/// </summary>
	static public Camera FindCameraForLayer (int layer)
	{
		Camera cam = Camera.main;
		if (cam == null) cam = Object.FindObjectOfType(typeof(Camera)) as Camera;
		return cam;
	}

	/// <summary>
	/// The component of the given type on the object or on its nearest parent that has one.
	/// </summary>
	static public T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		T comp = go.GetComponent<T>();

		if (comp == null)
		{
			Transform t = go.transform.parent;

			while (t != null && comp == null)
			{
				comp = t.gameObject.GetComponent<T>();
				t = t.parent;
			}
		}
		return comp;
	}

	/// <summary>
	/// Removes the colour codes ([rrggbb] and [-]) from the text.
	/// </summary>
	static public string StripSymbols (string text)
	{
		if (text != null)
		{
			for (int i = 0, imax = text.Length; i < imax; )
			{
				char c = text[i];

				if (c == '[')
				{
					int retVal = ParseSymbol(text, i);

					if (retVal > 0)
					{
						text = text.Remove(i, retVal);
						imax = text.Length;
						continue;
					}
				}
				++i;
			}
		}
		return text;
	}

	/// <summary>
	/// Length of the colour code starting at index, or 0 when there is none.
	/// </summary>
	static int ParseSymbol (string text, int index)
	{
		int length = text.Length;

		if (index + 2 < length && text[index + 1] == '-' && text[index + 2] == ']')
			return 3;

		if (index + 7 < length && text[index + 7] == ']')
		{
			for (int i = index + 1; i < index + 7; ++i)
			{
				if (System.Uri.IsHexDigit(text[i]) == false) return 0;
			}
			return 8;
		}
		return 0;
	}

	static public bool GetActive (GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}
}

/// <summary>
/// Layout arithmetic shared by the toolkit's layout components. Widgets are centred on their
/// position and sized by their scale, as NGUI 2 widgets are.
/// </summary>
static public class NGUIMath
{
	/// <summary>
	/// Bounds of the active widgets under root (root included), in root's own space (root's scale
	/// not applied). False when there is no widget.
	/// </summary>
	static public bool CalculateRelativeWidgetBounds (Transform root, out Vector3 min, out Vector3 max)
	{
		min = Vector3.zero;
		max = Vector3.zero;
		bool found = false;
		AddBounds(root, new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f), ref min, ref max, ref found);
		return found;
	}

	static void AddBounds (Transform t, Vector3 pos, Vector3 scale, ref Vector3 min, ref Vector3 max, ref bool found)
	{
		if (!t.gameObject.activeSelf) return;

		UIWidget w = t.gameObject.GetComponent<UIWidget>();

		if (w != null && w.enabled)
		{
			float hx = Mathf.Abs(scale.x) * 0.5f;
			float hy = Mathf.Abs(scale.y) * 0.5f;

			if (!found)
			{
				min = new Vector3(pos.x - hx, pos.y - hy, pos.z);
				max = new Vector3(pos.x + hx, pos.y + hy, pos.z);
				found = true;
			}
			else
			{
				min = new Vector3(Mathf.Min(min.x, pos.x - hx), Mathf.Min(min.y, pos.y - hy), Mathf.Min(min.z, pos.z));
				max = new Vector3(Mathf.Max(max.x, pos.x + hx), Mathf.Max(max.y, pos.y + hy), Mathf.Max(max.z, pos.z));
			}
		}

		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			Vector3 lp = child.localPosition;
			Vector3 ls = child.localScale;
			Vector3 childPos = new Vector3(pos.x + lp.x * scale.x, pos.y + lp.y * scale.y, pos.z + lp.z * scale.z);
			Vector3 childScale = new Vector3(scale.x * ls.x, scale.y * ls.y, scale.z * ls.z);
			AddBounds(child, childPos, childScale, ref min, ref max, ref found);
		}
	}
}
