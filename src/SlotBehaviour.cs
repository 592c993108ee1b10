/*
 * Wraps a slot object built from the ShopAvatar/Slot resource prefab: InstanceNew names it,
 * records the slot and leaves it inactive. Show then sets its texture, size and position and
 * activates it.
 */
using UnityEngine;

public class SlotBehaviour : MonoBehaviour
{
	public string Slot {
		get;
		private set;
	}

	public UITexture uiTexture {
		get;
		private set;
	}

	public Texture2DCached textureCached {
		get;
		private set;
	}

	public static SlotBehaviour InstanceNew (string slot)
	{
		GameObject obj = GameObject.Instantiate (Resources.Load ("ShopAvatar/Slot")) as GameObject;
		obj.name = string.Format ("slot_{0}", slot);

		SlotBehaviour behaviour = obj.GetComponent<SlotBehaviour> ();
		behaviour.Slot = slot;

		obj.SetActive (false);
		return behaviour;
	}

	void Awake ()
	{
		uiTexture = null;
		// Show, SetColor and GetColor need a child named Texture; without one, uiTexture stays
		// null.
		Transform textureTransform = gameObject.transform.FindChild ("Texture");
		if (textureTransform != null) {
			uiTexture = textureTransform.GetComponent<UITexture> ();
			textureCached = textureTransform.GetComponent<Texture2DCached> ();
		}
	}

	public void Show (Texture texture, Vector3 localPosition, float ratio = 1f)
	{
		uiTexture.mainTexture = texture;
		// Scale is the texture's pixel size times ratio, so a 256x128 texture at ratio 0.5 gives
		// 128x64.
		uiTexture.transform.localScale = new Vector2 (texture.width * ratio, texture.height * ratio);
		transform.localPosition = localPosition;
		gameObject.SetActive (true);
	}

	public void Hide ()
	{
		gameObject.SetActive (false);
	}

	public bool IsShown ()
	{
		// activeSelf reads only this object's own flag, not whether its parents are active.
		return gameObject.activeSelf;
	}

	public void SetColor (Color color)
	{
		uiTexture.color = color;
	}

	public Color GetColor ()
	{
		return uiTexture.color;
	}
}
