// Stand-in for the NGUI UI toolkit (widgets: UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot, UIInput, UISlider, UILocalize, anchors and stretches): components hold the state the code sets and reads; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every drawn element. As in NGUI 2, a widget is centred on its position and its size is
/// its transform's scale.
/// </summary>
public class UIWidget : MonoBehaviour
{
	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mDepth = 0;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; mColor = c; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>
	/// Sets the scale to the natural size of what the widget shows, when it is known.
	/// </summary>
	virtual public void MakePixelPerfect ()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3((float)System.Math.Round(pos.x), (float)System.Math.Round(pos.y), pos.z);
	}
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	/// <summary>
	/// The shown text; null is kept as an empty string, as the toolkit does.
	/// </summary>
	public string text
	{
		get { return mText; }
		set { mText = value == null ? "" : value; }
	}
}

/// <summary>
/// The sprite sheet a UISprite takes its sprites from: each entry names a picture of the sheet and
/// its rectangle there, as the atlas asset holds them.
/// </summary>
public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name;
		public Rect outer;
	}

	[SerializeField] List<Sprite> mEntries = new List<Sprite>();

	public Sprite GetSprite (string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		return mEntries.Find(delegate(Sprite entry) { return entry.name == name; });
	}
}

public class UISprite : UIWidget
{
	public enum FillDirection
	{
		Radial360,
	}

	public UIAtlas atlas;

	[SerializeField] string mSpriteName;
	[SerializeField] FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField] float mFillAmount = 1.0f;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	public FillDirection fillDirection
	{
		get { return mFillDirection; }
		set { mFillDirection = value; }
	}

	/// <summary>
	/// Filled part, from 0 to 1.
	/// </summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Min(1f, Mathf.Max(0f, value)); }
	}

	/// <summary>
	/// The atlas entry named by spriteName, or null when there is no atlas or no such sprite.
	/// </summary>
	public UIAtlas.Sprite GetAtlasSprite ()
	{
		if (atlas == null) return null;
		return atlas.GetSprite(mSpriteName);
	}

	override public void MakePixelPerfect ()
	{
		base.MakePixelPerfect();
		UIAtlas.Sprite sp = GetAtlasSprite();

		if (sp != null)
		{
			transform.localScale = new Vector3((float)System.Math.Round(sp.outer.width), (float)System.Math.Round(sp.outer.height), 1f);
		}
	}
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	override public void MakePixelPerfect ()
	{
		base.MakePixelPerfect();

		if (mTexture != null)
		{
			transform.localScale = new Vector3(mTexture.width, mTexture.height, 1f);
		}
	}
}

/// <summary>
/// Groups widgets; clipRange is the visible window (x, y centre; z, w width and height).
/// </summary>
public class UIPanel : MonoBehaviour
{
	[SerializeField] Vector4 mClipRange;
	[SerializeField] float mAlpha = 1f;

	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Min(1f, Mathf.Max(0f, value)); }
	}
}

/// <summary>
/// Top of the UI hierarchy: the virtual height the UI is laid out for.
/// </summary>
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public int activeHeight
	{
		get { return manualHeight; }
	}

	/// <summary>
	/// UI units per screen pixel: the active height over the height the main camera draws.
	/// </summary>
	public float pixelSizeAdjustment
	{
		get
		{
			Camera cam = Camera.main;
			if (cam == null) return 1f;
			float height = cam.pixelRect.height;
			if (height < 2f) return 1f;
			return activeHeight / height;
		}
	}
}

/// <summary>
/// Text entry field. When empty it shows defaultText in its label.
/// </summary>
public class UIInput : MonoBehaviour
{
	public UILabel label;

	string mText = "";
	string mDefaultText = "";

	void Awake ()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
		UpdateLabel();
	}

	public string text
	{
		get { return mText; }
		set
		{
			mText = value == null ? "" : value;
			UpdateLabel();
		}
	}

	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value == null ? "" : value;
			UpdateLabel();
		}
	}

	void UpdateLabel ()
	{
		if (label != null) label.text = string.IsNullOrEmpty(mText) ? mDefaultText : mText;
	}
}

/// <summary>
/// Slider, in numberOfSteps steps; no player moves it here.
/// </summary>
public class UISlider : MonoBehaviour
{
	public int numberOfSteps = 0;
}

/// <summary>
/// Puts the localized text of key, filled with parameters, into the label (or the input's default
/// text) on the same object.
/// </summary>
public class UILocalize : MonoBehaviour
{
	public string key;

	string[] mParameters;
	bool mStarted = false;

	public string[] parameters
	{
		get { return mParameters; }
		set
		{
			mParameters = value;
			if (mStarted) Localize();
		}
	}

	void Start ()
	{
		mStarted = true;
		Localize();
	}

	void OnEnable ()
	{
		if (mStarted) Localize();
	}

	/// <summary>
	/// With no key set, the label's own text is taken as the key.
	/// </summary>
	public void Localize ()
	{
		UILabel shown = GetComponent<UILabel>();
		if (shown == null) return;
		if (string.IsNullOrEmpty(key)) key = shown.text;

		string localized = "";
		if (!string.IsNullOrEmpty(key))
		{
			if (mParameters == null) localized = CyteTec.Localization.Localization.Localize(key);
			else localized = CyteTec.Localization.Localization.Localize(key, mParameters);
		}

		UIInput field = NGUITools.FindInParents<UIInput>(gameObject);
		bool isFieldLabel = field != null && field.label == shown;
		if (isFieldLabel) field.defaultText = localized;
		else shown.text = localized;
	}
}

/// <summary>
/// Keeps a sprite within the bounds it had before: the sprite takes its natural size and is scaled
/// down, keeping its proportions, when that is larger than the previous scale.
/// </summary>
static public class UISpriteUtil
{
	static public void ShrinkSprite (UISprite sprite)
	{
		if (sprite == null) return;

		Vector3 bounds = sprite.transform.localScale;
		sprite.MakePixelPerfect();
		Vector3 size = sprite.transform.localScale;

		float factor = 1f;
		if (size.x > bounds.x && size.x > 0f) factor = Mathf.Min(factor, bounds.x / size.x);
		if (size.y > bounds.y && size.y > 0f) factor = Mathf.Min(factor, bounds.y / size.y);

		if (factor < 1f)
			sprite.transform.localScale = new Vector3(size.x * factor, size.y * factor, size.z);
	}
}

/// <summary>
/// Anchors an object to a side of the screen; relativeOffset is the offset in screen fractions.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public Vector2 relativeOffset;
}

/// <summary>
/// Anchor whose offset is given in pixels. Only its enabled state is used here.
/// </summary>
public class UIAnchorRelativeOffsetInPixels : MonoBehaviour
{
}

/// <summary>
/// Stretches its object to the size of widgetContainer, every frame while enabled.
/// </summary>
public class UIStretchWithPadding : MonoBehaviour
{
	public UIWidget widgetContainer;

	void Update ()
	{
		if (widgetContainer == null) return;

		Vector3 size = widgetContainer.transform.localScale;
		transform.localScale = new Vector3(size.x, size.y, transform.localScale.z);
	}
}
