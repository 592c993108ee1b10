// Stand-in for the NGUI UI toolkit (NGUITools, NGUIMath): helpers over the engine stand-in; no rendering, sounds only as AudioSource state.
using System.Text;
using UnityEngine;

/// <summary>
/// The toolkit's helper functions that the game calls.
/// </summary>
static public class NGUITools
{
	static AudioSource mSource;

	static public AudioSource PlaySound (AudioClip clip) { return PlaySound(clip, 1f, 1f); }

	/// <summary>
	/// Plays the clip once, at volume times the "Sound" volume kept in PlayerPrefs, on the audio
	/// source of the main camera (or of a sound object made for it) and returns that source; null
	/// when there is no clip or the volume is too low to hear.
	/// </summary>
	static public AudioSource PlaySound (AudioClip clip, float volume, float pitch)
	{
		float heard = volume * PlayerPrefs.GetFloat("Sound", 1f);
		if (clip == null || heard <= 0.01f) return null;

		if (mSource == null)
		{
			Camera cam = Camera.main;
			GameObject holder = cam != null ? cam.gameObject : new GameObject("NGUI Sound");
			mSource = holder.GetComponent<AudioSource>();
			if (mSource == null) mSource = holder.AddComponent<AudioSource>();
		}
		mSource.pitch = pitch;
		mSource.PlayOneShot(clip, heard);
		return mSource;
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
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T found = t.gameObject.GetComponent<T>();
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>
	/// The text without its colour codes ([rrggbb] and [-]).
	/// </summary>
	static public string StripSymbols (string text)
	{
		if (text == null) return null;

		StringBuilder plain = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			int code = ColourCodeLength(text, i);
			if (code > 0) i += code;
			else plain.Append(text[i++]);
		}
		return plain.ToString();
	}

	static int ColourCodeLength (string text, int at)
	{
		if (text[at] != '[') return 0;
		if (at + 3 <= text.Length && text.Substring(at, 3) == "[-]") return 3;
		if (at + 8 > text.Length || text[at + 7] != ']') return 0;

		for (int k = at + 1; k < at + 7; ++k)
		{
			if (!System.Uri.IsHexDigit(text[k])) return 0;
		}
		return 8;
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
