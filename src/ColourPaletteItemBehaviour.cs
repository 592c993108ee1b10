/*
 * A single swatch in the colour grid: a prefab instance from Resources tinted with one colour.
 * Hover previews that colour, and Click applies it and closes the palette, both through the
 * palette's static Instance.
 */
using UnityEngine;

public class ColourPaletteItemBehaviour : MonoBehaviour {

	private UISprite colourSprite;

	public Color colour;

	/// <summary>
	/// The colour is assigned after Instantiate, which is after this object's Awake, so Start
	/// applies it to the sprite. The object's name carries the colour as hex ARGB.
	/// </summary>
	public static GameObject InstanceNew(Transform parent, Color colour) {
		GameObject inst = Instantiate (Resources.Load ("ShopAvatar/ColourPaletteItem")) as GameObject;
		inst.name = string.Format("ColourPaletteItem_{0}", ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Serialize(colour));
		inst.transform.parent = parent;
		inst.transform.localScale = Vector3.one;
		inst.transform.localPosition = Vector3.zero;
		inst.transform.localRotation = Quaternion.identity;
		ColourPaletteItemBehaviour script = inst.GetComponent<ColourPaletteItemBehaviour> ();
		script.colour = colour;
		
		return inst;
	}
	
	// Use this for initialization
	void Awake () {
		
		Transform t = transform.FindChild ("ColourSprite");
		if (t != null) {
			this.colourSprite = t.gameObject.GetComponent<UISprite> ();
		}
	}
	
	void Start() {
		if (colourSprite != null) {
			colourSprite.color = colour;
		}
	}

	void Hover() {
		if (ColourPaletteBehaviour.Instance != null) {
			ColourPaletteBehaviour.Instance.SetColour(colour);
		}
	}

	void Click() {
		if (ColourPaletteBehaviour.Instance != null) {
			ColourPaletteBehaviour.Instance.SetColour(colour);
			ColourPaletteBehaviour.Instance.Hide();
		}
	}

}
