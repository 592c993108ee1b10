/*
 * One row of the team's player list. Init shows the player's icon, name, points, rounds and
 * captain star. It also records those values, with the user id and flag, in the
 * SerializableDictionary on the icon object. Start aims the icon's UIButtonMessage at
 * MyTeamContent's ShowPlayerDetails, which reads that dictionary when the icon is clicked.
 * Dictionary.Add throws on an existing key, so Init and each setter may run only once per row.
 * dataSend is taken in Init, so Init must come before any direct setter call.
 */
using UnityEngine;
using System;

public class MyTeamPlayerBehaviour : MonoBehaviour
{
    /// <summary>
    /// The icon limits differ from the team header's, giving a taller frame.
    /// </summary>
    private float maxAvatarWidth = 102;
    private float maxAvatarHeight = 144;

    private string myTexture, myName;
    private bool isCaptain;
    private int myPoints, myRounds, totalRounds;
    private GameObject captainStar, myIconObject, myNameObject, myPointsObject, myRoundsObject;

    private SerializableDictionary dataSend;


    // ---------------------------------------
    // Methods

    private void Awake()
    {        
        captainStar = transform.FindChild("playerStar").gameObject;
        myIconObject = transform.FindChild("playerIcon").gameObject;        
        myNameObject = transform.FindChild("playerName").gameObject;
        myPointsObject = transform.FindChild("playerPoints").gameObject;
        myRoundsObject = transform.FindChild("playerRounds").gameObject;
    }    

	private void Start()
	{
        // ------------------------------
        // Set the button messages here

        myIconObject.GetComponent<UIButtonMessage>().target = GameObject.Find("MyTeamContent");
        myIconObject.GetComponent<UIButtonMessage>().functionName = "ShowPlayerDetails";
    }

    public void Init(string iconTexture, string playerName, int playerPoints, int playerRounds, int totalRounds, bool captain, int userId, string flag)
    {
        // Stores the dictionary reference that every setter below adds to.
        dataSend = myIconObject.GetComponent<SerializableDictionary>();
        dataSend.Dictionary.Add("userId", userId.ToString());
        dataSend.Dictionary.Add("userFlag", flag);

        SetIcon(iconTexture);
        SetName(playerName);
        SetPoints(playerPoints);
        SetRounds(playerRounds, totalRounds);
        SetCaptain(captain);
    }


    // -------------------------
    // Set methods

    public void SetName(string playerName)
    {
        myName = playerName;
        dataSend.Dictionary.Add("userName", myName);
        myNameObject.GetComponent<UILabel>().text = myName;
    }

    public void SetIcon(string iconTexture)
    {
        myTexture = iconTexture;
        dataSend.Dictionary.Add("icon", myTexture);

        myIconObject.GetComponent<Texture2DCached>().SetUrl(myTexture, (Texture avatarTexture) =>
        {
            if(avatarTexture != null)
            {
                // Same fit as the team header but within 102x144. For example, a 204x144 texture
                // gives factors 0.5 and 1 and is scaled to 102x72.
                float iconWidth = avatarTexture.width > maxAvatarWidth ? maxAvatarWidth / avatarTexture.width : 1;
                float iconHeight = avatarTexture.height > maxAvatarHeight ? maxAvatarHeight / avatarTexture.height : 1;
                float commonScale = Math.Min(iconWidth, iconHeight);

                // The texture can arrive after the row was destroyed, for example when the list is
                // cleared. Unity's overloaded null check on the row and its objects skips the
                // update then.
                if(this != null && gameObject != null && myIconObject != null)
                {
                    myIconObject.transform.localScale = new Vector3(avatarTexture.width * commonScale, avatarTexture.height * commonScale, 0);

                    myIconObject.GetComponent<UITexture>().mainTexture = avatarTexture;
                }
            }
        });                               
    }

    public void SetPoints(int playerPoints)
    {
        myPoints = playerPoints;
        dataSend.Dictionary.Add("playerPoints", myPoints.ToString());

        // -1 means no points to show, so the label is blanked.
        if (myPoints != -1)
        {
            myPointsObject.GetComponent<UILabel>().text = CyteTec.Localization.Localization.Localize("player_points", playerPoints.ToString());
        }
        else
        {
            myPointsObject.GetComponent<UILabel>().text = string.Empty;
        }
    }
    
    public void SetRounds(int playerRounds, int totalRounds)
    {     
        // -1 rounds blanks the label and adds no round keys to the dictionary.
        if (playerRounds != -1)
        {
            myRounds = playerRounds;
            this.totalRounds = totalRounds;
            dataSend.Dictionary.Add("myRounds", playerRounds.ToString());
            dataSend.Dictionary.Add("totalRounds", totalRounds.ToString());
            // Shown as played over total, for example "3/5". The colour below uses one value when
            // the rounds equal the total and another otherwise.
            myRoundsObject.GetComponent<UILabel>().text = myRounds.ToString() + "/" + totalRounds.ToString();
            myRoundsObject.GetComponent<UILabel>().color = playerRounds == totalRounds ? ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize("FF457c45") : ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize("FF970202");
        }
        else
        {
            myRoundsObject.GetComponent<UILabel>().text = string.Empty;
        }
     
    }

    public void SetCaptain(bool captain)
    {
        isCaptain = captain;
        dataSend.Dictionary.Add("isCaptain", captain.ToString());
        // Prefixes the object name with "aa" for the captain and "bb" for others; each call adds
        // another prefix.
        gameObject.name = isCaptain ? "aa" + gameObject.name : "bb" + gameObject.name;

        // Only hides the star; a captain row leaves the star's alpha as it was.
        if (!captain)
        {
            captainStar.GetComponent<UISprite>().alpha = 0;
        }
    }
}
