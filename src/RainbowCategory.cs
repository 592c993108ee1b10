/*
 * Sets up one category tile: a localized label, a background tint from a hex ARGB string, and an
 * icon. The icon comes from the UI atlas or, failing that, from a texture loaded by URL.
 * Initializate must run first, because it finds the sprite and texture children that SetSprite
 * uses, and then it passes each value through its setter. The category bit is also added as an
 * option entry to the SerializableDictionary on the same GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using CyteTec;

public class RainbowCategory : MonoBehaviour {

  private int catPos, bitCategory;
  private GameObject spriteCategory,textureCategory;
  /// <summary>
  /// Placeholder values returned by the getters until Initializate sets real ones.
  /// </summary>
  private string progIdCat = "ProgIDNotAvaliable";
  private string nameCategory = "nameNotAvaliable";
  private string colourCat = string.Empty;
  private string nameSprite = string.Empty;

  public void Initializate(string progId,string name,int pos,string nSprite,string color,int bitCat)
  {
    // Children must be found before SetSprite runs, since it reads and destroys them.
    spriteCategory=this.gameObject.transform.FindChild("spriteCat").gameObject;
    textureCategory=this.gameObject.transform.FindChild("textureCat").gameObject;
    this.SetProgIdCat(progId);
    this.SetNameCategory(name);
    this.SetCatPos(pos);
    this.SetSprite(nSprite);
    this.SetColour(color);
    this.SetBitCategory(bitCat);
  }
	
	public void SetProgIdCat(string progId){
		progIdCat = progId;
	}

  public void SetNameCategory(string name)
  {
    nameCategory = name;

    // The name is used as a localization key, and the label is drawn in black.
    this.gameObject.transform.FindChild("labelCat").GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize(nameCategory);
		this.gameObject.transform.FindChild("labelCat").GetComponent<UILabel> ().color = Color.black;		
  }

  public void SetCatPos(int pos)
  {
    catPos = pos;
  }

  public void SetSprite(string nSprite)
  {
    nameSprite = nSprite;

    // The prefab's scale is captured before MakePixelPerfect resizes the sprite, and later serves
    // as the size limit.
    float previousXscale = spriteCategory.GetComponent<UISprite>().transform.localScale.x;
    float previousYscale = spriteCategory.GetComponent<UISprite>().transform.localScale.y;

		spriteCategory.GetComponent<UISprite> ().spriteName = nSprite;
		spriteCategory.GetComponent<UISprite> ().MakePixelPerfect ();

		// No sprite of that name in the atlas: the sprite child is removed and nSprite is used as
		// a texture URL.
		if (spriteCategory.GetComponent<UISprite> ().GetAtlasSprite () == null) {

			Vector3 oldPos = spriteCategory.GetComponent<UISprite> ().transform.localPosition;
			DestroyImmediate (spriteCategory);
			textureCategory.GetComponent<Texture2DCached>().SetUrl(nameSprite,delegate(Texture catTexture)
			{
				if(catTexture!=null)
				{
					Logging.Log("LOADED "+nameSprite);
					textureCategory.GetComponent<UITexture>().mainTexture = catTexture;
				}else{
					Logging.Log("LA TEXTURA ES NULL!!! "+nameSprite);
				}
			});

		} else {
			// The atlas sprite is used, so the texture child is removed and only one icon remains.
			DestroyImmediate (textureCategory);

			// Shrinks to fit without growing: a previous 100 by 50 that became 200 by 80 gives
			// factors 0.5 and 0.625, and the smaller one yields 100 by 40.
			float xScaleChange = spriteCategory.GetComponent<UISprite> ().transform.localScale.x > previousXscale ? previousXscale / spriteCategory.GetComponent<UISprite> ().transform.localScale.x : 1;
			float yScaleChange = spriteCategory.GetComponent<UISprite> ().transform.localScale.y > previousYscale ? previousYscale / spriteCategory.GetComponent<UISprite> ().transform.localScale.y : 1;
			float finalScaleChange = Mathf.Min (xScaleChange, yScaleChange);
			spriteCategory.GetComponent<UISprite> ().transform.localScale *= finalScaleChange;
		}
  }

  public string GetProgIdCat()
  {
    return progIdCat;
  }

  public string GetNameCategory()
  {
    return nameCategory;
  }

  public int GetCatPos()
  {
    return catPos;
  }

  public void SetColour(string color)
  {
    colourCat = color;

    // The string is parsed as hex ARGB.
    this.gameObject.transform.FindChild("backgroundCat").GetComponent<UISprite>().color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize(color);
  }

  public void SetBitCategory(int bC)
  {
    bitCategory = bC;
    // Each call adds an option entry holding the bit as text.
    this.gameObject.GetComponent<SerializableDictionary>().dictionaryConfig.Add(new SerializableDictionary.KeyValuePair("option", bitCategory.ToString()));
  }

  public int GetBitCategory()
  {
    return bitCategory;
  }

}
