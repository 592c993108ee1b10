/*
 * Fills one waiting-screen player slot: SetAll applies background colour, nick label and avatar in
 * turn, finding each child by name. The colour is a hex ARGB string, and the avatar is loaded from
 * a URL, then scaled to fit inside maxAvatarWidth by maxAvatarHeight.
 */
using UnityEngine;
using System;

public class PlayerWaitingScreenBehaviour : MonoBehaviour
{
	public string color;
	public string nick;
    public float maxAvatarWidth = 115f;
    public float maxAvatarHeight = 77f;
	
	public void SetAll(string sColour, string name, string urlAvatar)
	{
		this.SetBackGroundColour(sColour);
		this.SetNickName(name);
		this.SetAvatar(urlAvatar);
	}
	
	public void SetBackGroundColour(string sColour)
	{
		color = sColour;
		gameObject.transform.FindChild("backGroundAvatar").GetComponent<UISprite>().color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize(sColour); 
	}
	
	public void SetNickName(string name)
	{
		gameObject.transform.FindChild("nickLabel").GetComponent<UILabel>().text = name;
		nick = name;
	}
	
	public void SetAvatar(string urlAvatar)
	{
		GameObject myAvatar = gameObject.transform.FindChild("avatar").gameObject;
		myAvatar.GetComponent<Texture2DCached>().SetUrl(urlAvatar, delegate(Texture avatarTexture) {
            if (avatarTexture != null)
            {
                // Each ratio shrinks only an oversized side and the smaller ratio wins, keeping
                // the aspect ratio; a 230x77 texture gives 0.5 and 1, so it is scaled to 115x38.5.
                // The later check skips scaling if this component was destroyed or its object is
                // inactive.
                float widthResizeRatio = avatarTexture.width > maxAvatarWidth ? maxAvatarWidth / avatarTexture.width : 1.0F;
                float heigthResizeRatio = avatarTexture.height > maxAvatarHeight ? maxAvatarHeight / avatarTexture.height : 1.0F;
                float scaleRatio = Math.Min(widthResizeRatio, heigthResizeRatio);

                if (avatarTexture != null && this != null && gameObject.activeSelf) {
                    myAvatar.transform.localScale = new Vector3(avatarTexture.width * scaleRatio, avatarTexture.height * scaleRatio, 0);
                } 
            }
        });
	}

}
