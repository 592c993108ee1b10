using UnityEngine;
using System;
using Sfs2X.Entities;

/// <summary>
/// This script is attached to a GameObject representing a user in the online users list.
/// Destroy this object, to remove this user from the list.
/// 
/// Look into the prefab for this object to see how the ui is wired up.
/// </summary>
public class UserItem : MonoBehaviour {

	// USER
	public SFSUser user { get; private set; }

    //CLIPING
	public UIStretchWithPadding outlineStretch;
    
    //OTROS
    private UILabel userName;
    private UITexture userAvatar;
    private UILabel userCredits;
    private UILabel numberLevel;
    private string credits; //optimization

	public float maxImagenWidth;
    public float maxImagenHeight;

	void Awake()
	{	
		// Wires clipping and sends button messages to "UsersComponent"; both objects must exist by
		// name in the scene.
		UIWidget bgWidget = GameObject.Find("ClippingBG").GetComponent<UIWidget>();
		outlineStretch.widgetContainer = bgWidget;

        GetComponent<UIButtonMessage>().target = GameObject.Find("UsersComponent");

	    userName = transform.FindChild("Name").GetComponent<UILabel>();
        
		userAvatar = transform.FindChild("Avatar").GetComponent<UITexture>();
        userCredits = transform.FindChild("Credits").GetComponent<UILabel>();
        numberLevel = transform.FindChild("Level/NumberLevel").GetComponent<UILabel>();

        credits = string.Empty;
	}

	/// <summary>
	/// Set the User connected to this object.
	/// </summary>
	/// <param name="u">User.</param>
	public void SetUser(SFSUser u)
	{
		user = u;

		if (user.ContainsVariable("userName"))
		{
			userName.text = user.GetVariable("userName").GetStringValue();
		}
		else if (user.ContainsVariable("name"))
		{
            userName.text = user.GetVariable("name").GetStringValue();
		}
		else if (user.ContainsVariable("fbFirstName"))
        {
			userName.text = user.GetVariable("fbFirstName").GetStringValue();
		}
		else
		{
			userName.text = user.Name;
		}

        if (user.ContainsVariable("credits"))
        {
            // Formatted again on every update, e.g. 12500 shows "12,500 ≠" under an English
            // culture.
            credits = user.GetVariable("credits").GetIntValue().ToString("N0", CyteTec.Localization.Localization.instance.CurrentCultureInfo) + " " + '≠';
            userCredits.text = credits;
        }

		if(user.ContainsVariable("URLavatar"))
		{
            Texture2DCached.NewInstance(null).CacheUrl(user.GetVariable("URLavatar").GetStringValue(), (avatarTexture) =>
            {
				 
				    // The avatar is shown even when the download returns null, leaving an empty
				    // texture.
				    userAvatar.gameObject.SetActive(true);
                    userAvatar.mainTexture = avatarTexture;

                    if (avatarTexture != null)
                    {
                        // Scales down to fit both limits while keeping the aspect ratio, never up:
                        // 200x100 within 100x100 gives scale 0.5, size 100x50.
                        float xScale = (avatarTexture.width > maxImagenWidth) ? maxImagenWidth / avatarTexture.width : 1;
                        float yScale = (avatarTexture.height > maxImagenHeight) ? maxImagenHeight / avatarTexture.height : 1;

                        float scale = Math.Min(xScale, yScale);

                        this.userAvatar.transform.localScale = new Vector2(avatarTexture.width * scale, avatarTexture.height * scale);
                    }
                
            });
		}

        if (user.ContainsVariable("points"))
        {
            // The level is derived locally from the points variable; without it the label keeps
            // its old text.
            int level = Account.instance.GetLevelInt(user.GetVariable("points").GetIntValue());
            numberLevel.text = level.ToString();
        }

        if (user.ContainsVariable("country"))
        {
	        string flagUrl = Account.GetFlagUrl(user.GetVariable("country").GetStringValue());

            Texture2DCached.NewInstance(null).CacheUrl(flagUrl, (texture) =>
            {
                if (texture != null && this != null)
                {
                    transform.FindChild("Flag").GetComponent<UITexture>().mainTexture = texture;
                }
            });
        }
	}

    void RefreshTexture(UITexture uitexture, Texture2D t)
    {
        if (uitexture != null && t != null)
        {
            uitexture.mainTexture = t;
				
			}

    }

	/// <summary>
	/// Determines whether the SFSUser u is the User this item is representing.
	/// </summary>
	/// <returns><c>true</c> if this instance is user the specified u; otherwise, <c>false</c>.</returns>
	/// <param name="u">U.</param>
	public bool IsUser(SFSUser u)
	{
		// Matches on SFS session id, so one account seen twice counts as two users.
		return user.Id == u.Id;
	}
}
