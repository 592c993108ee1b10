/*
 * Shows an image as an atlas sprite when the atlas has a sprite of that name, and otherwise as a
 * texture loaded from the name, so normally only one of the two children stays active. Size, color
 * and fill calls go to both children, with fill mapped to alpha for the texture.
 */
using UnityEngine;

public class SpriteOrTexture : MonoBehaviour {
	
	GameObject sprite;
	GameObject texture;
	string nameImage;

	void Awake(){
	sprite = transform.Find("sprite").gameObject;
	texture = transform.Find("texture").gameObject;
	}


	public void Inicializate(string image)
	{
		sprite.SetActive(true);
		texture.SetActive(true);
	
	nameImage=image;

		sprite.GetComponent<UISprite>().spriteName=nameImage;
		// A name missing from the atlas is treated as a texture source. The texture takes the
		// sprite's position and scale, and keeps its current image if the load returns null.
		if(sprite.GetComponent<UISprite>().GetAtlasSprite() == null)
		{
			Vector3 spriteLocalPosition = sprite.transform.localPosition;
			Vector3 spritelocalScale = sprite.transform.localScale;
			sprite.SetActive (false);

				

			texture.transform.localPosition = spriteLocalPosition;
			texture.transform.localScale = spritelocalScale;
			texture.GetComponent<Texture2DCached>().SetUrl( nameImage  ,  delegate( Texture streamTexture) {
				
				if (streamTexture != null)
				{
					texture.GetComponent<UITexture>().mainTexture = streamTexture;
				}
				
			});
		}
		else 
		{
			texture.SetActive (false);
		}
	}

	public void SetSize(float sizeX , float sizeY)
	{
		Vector3 nuevoTam = new Vector3 (sizeX, sizeY, 1f);

		if (sprite != null)
			
		{
			sprite.transform.localScale = nuevoTam;

		}

		if (texture != null)
			texture.transform.localScale = nuevoTam;

	}

	public void SetColor(Color newColor)
	{

		if (sprite != null)
		{
			
			sprite.GetComponent<UISprite>().color = newColor;
			
		}
		if (texture != null)
			texture.GetComponent<UITexture>().color = newColor;

	}

	public void SetFillDirection(UISprite.FillDirection dir)
	{
		sprite.GetComponent<UISprite> ().fillDirection = dir;
	
	}


	public void Fill(float ammount)
	{ 
		if (sprite != null)
			sprite.GetComponent<UISprite> ().fillAmount = ammount;

		if (texture != null)
			texture.GetComponent<UITexture> ().alpha = ammount;
	}

	public float GetFillAmout()
	{ 
		// These checks test whether a child exists, not whether it is active, so the sprite's fill
		// is returned whenever the sprite object exists.
		if (sprite != null)
			return sprite.GetComponent<UISprite> ().fillAmount ;

		if (texture != null)
			return  texture.GetComponent<UITexture> ().alpha;

		return 0f;
	}



	public void SetImage(SpriteOrTexture source)
	{
		
		// Mirrors the source's mode by turning off the child the source has off, then copies the
		// image into whichever children are still active; nothing is switched back on here.
		if (!source.texture.activeSelf)
		{
			
			texture.SetActive(false);
		}
		else if (!source.sprite.activeSelf)
		{
			sprite.SetActive(false);
			
		}

		if (sprite.activeSelf)
		{
			
			sprite.GetComponent<UISprite>().spriteName=source.sprite.GetComponent<UISprite>().spriteName;
		}
		if (texture.activeSelf)
		{
			
			texture.GetComponent<UITexture>().mainTexture = source.texture.GetComponent<UITexture>().mainTexture ;
		}
		
	}
}
