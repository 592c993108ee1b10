/*
 * Shows the team header: icon, name and ranking position. Init sets all three, and the icon is
 * loaded asynchronously through Texture2DCached. A loaded icon is shrunk to fit within 128x128
 * while keeping its aspect ratio.
 */
using System;
using UnityEngine;

using CyteTec.Localization;

public class MyTeamInfoBehaviour : MonoBehaviour
{
    private float maxAvatarWidth = 128;
    private float maxAvatarHeight = 128;


    private GameObject myIcon, myName, myPos;

    private string icon, name;
    private int pos;


    // ---------------------------------------
    // Methods

    void Awake()
    { 
        // Children are found by fixed names; a missing one throws here.
        myIcon = transform.FindChild("iconTeam").gameObject;
        myName = transform.FindChild("nameTeam").gameObject;
        myPos = transform.FindChild("posTeam").gameObject;
    }

    public void Init(string iconUrl, string teamName, int teamPos)
    {
        SetIcon(iconUrl);
        SetName(teamName);
        SetPos(teamPos);
    }


    // -------------------------
    // Set methods

    public void SetIcon(string iconUrl)
    {
        icon = iconUrl;
        myIcon.GetComponent<Texture2DCached>().SetUrl(icon, (Texture avatarTexture) =>
        {
            if (avatarTexture != null)
            {
                // Each factor is below 1 only when that side exceeds the limit, and the smaller
                // factor is used for both sides. For example, 256x64 gives 0.5 and 1, so it scales
                // by 0.5 to 128x32, while a 100x100 icon keeps its size.
                float iconWidth = avatarTexture.width > maxAvatarWidth ? maxAvatarWidth / avatarTexture.width : 1;
                float iconHeight = avatarTexture.height > maxAvatarHeight ? maxAvatarHeight / avatarTexture.height : 1;
                float commonScale = Math.Min(iconWidth, iconHeight);
                myIcon.transform.localScale = new Vector3(avatarTexture.width * commonScale, avatarTexture.height * commonScale, 0);

                myIcon.GetComponent<UITexture>().mainTexture = avatarTexture;
            }
        });
    }

    public void SetName(string teamName)
    {
        name = teamName;
        myName.GetComponent<UILabel>().text = name;
    }

    public void SetPos(int teamPos)
    {
        pos = teamPos;
        // -1 is the loader's value for an unranked team and is shown as "?".
        myPos.GetComponent<UILabel>().text = (pos != -1) ? pos.ToString() : "?";       
    }
}
