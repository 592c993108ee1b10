/*
 * Drives the profile menu. Each time it is enabled it fills the name, credits, ranking, level,
 * avatar, flag and achievement labels from Account, listens for credit changes until disabled, and
 * builds the flag picker once. Each flag button carries a country. Choosing a new country shows
 * its flag at once, saves it to the backend, and on success refreshes the account flag and the
 * culture.
 */
using CyteTec.Data;
using CyteTec.Data.Json;
using CyteTec.Localization;
using CyteTec.Log;
using System.Collections.Generic;
using UnityEngine;
using Translation;

public class ProfileMenuBehaviour : MonoBehaviour
{
    public float avatarMaxWidth;
    public float avatarMaxHeight;
    /// <summary>
    /// Set back to true on each enable. Only the first build of the picker can set it false, when
    /// there are no flags, and then showFlagsMenu keeps the empty picker closed.
    /// </summary>
    bool showFlagsPanel;

    GameObject avatarImg;
    GameObject coins;
    GameObject username;
    GameObject levelLabel;
    GameObject flag;
    GameObject numLogros;
    GameObject rankingPosition;
    GameObject flagRoot;

    private void Awake()
    {
        // FindChild returns null for a missing path, so the .gameObject access throws if the
        // prefab layout changes.
        avatarImg = transform.FindChild("Inner/Profile/Avatar/Texture").gameObject;
        coins = transform.FindChild("Inner/Coins/Label").gameObject;
        username = transform.FindChild("Inner/Profile/Name/Label").gameObject;
        levelLabel = transform.FindChild("Inner/Profile/Level/Label").gameObject;
        flag = transform.FindChild("Inner/Profile/Bandera/Texture").gameObject;
        numLogros = transform.FindChild("Inner/Achievements/lblNumLogros").gameObject;
        rankingPosition = transform.FindChild("Inner/Ranking/lblPosition").gameObject;
        flagRoot = transform.FindChild("Inner/BanderaRoot").gameObject;

        // With fewer than two languages there is nothing to switch to, so the language button is
        // hidden.
        if (LanguageManager.instance.Languages.Count < 2)
        {
            transform.FindChild("Inner/buttonLanguage").gameObject.SetActive(false);
        }
    }
	
	private void OnEnable() {
        showFlagsPanel = true;
        ToroBarBehaviour.Instance.SetEnable(true);

        // Paired with RemoveObjectValueListener in OnDisable, so a disabled menu stops getting
        // credit updates.
        Account.instance.AddObjecValuetListener("credits", OnCredits);
        UpdateData();

        showFlagsMenu(null);

        if (Backend.instance.IsAnonymous())
        {
            MessagePopupPredefined.ShowJoin(false);
        }
    }

    private void OnDisable()
    {
        Account.instance.RemoveObjectValueListener("credits", OnCredits);
    }

    private void OnCredits(string progId, object before, object after)
    {
        // When the cast yields null, the coins label keeps its previous text.
        int? credits = SecureCasting.Cast(after, (int?)null);

        if (credits.HasValue)
        {
            SetCredits(credits.Value);
        }
    }

    private void UpdateData()
    {
        if (Account.instance.GetUserProfile() != null)
        {
            username.GetComponent<UILabel>().text = Account.instance.GetUserValue("userName", string.Empty);
            SetCredits(Account.instance.Credits);
			
			// A parsed value of 0 is shown as "?". Any other value is shown as its number.
			int rankingPos = SecurestringConverter.toInt(Account.instance.GetUserValue("rankingPos", string.Empty), 0);
			string ranking = ( rankingPos != 0 ) ? rankingPos.ToString() : "?";
			
			rankingPosition.GetComponent<UILabel>().text = ranking;

            SetLevel(Account.instance.level);
            SetAvatar(Account.instance.AvatarURL);

            // The texture arrives in a callback. The this != null test uses Unity's
            // destroyed-object comparison, so a menu destroyed in the meantime is not touched.
            flag.GetComponent<Texture2DCached>().CacheUrl(Account.instance.FlagURL, texture =>
            {
                if (texture != null && this != null)
                    flag.GetComponent<UITexture>().mainTexture = texture;
            });

            numLogros.GetComponent<UILabel>().text = Account.instance.GetUserValue("achievements", "0");

            UpdatedFlagsPanel();
        }
    }

    private void SetLevel(int level)
    {
        levelLabel.GetComponent<UILabel>().text = level.ToString();
    }

    private void SetAvatar(string URLavatar)
    {
        // Scales by the smaller of the two ratios so the texture on the UITexture fits both bounds
        // and keeps its aspect. With 100x100 bounds and a 200x50 texture, sizeX is 0.5 and sizeY
        // is 2, so the scale is 100x25.
        avatarImg.GetComponent<Texture2DCached>().CacheUrl(URLavatar, texture =>
        {
            Texture avatarTexture = avatarImg.GetComponent<UITexture>().mainTexture;
            
            if (avatarTexture != null)
            {
                float sizeX = avatarMaxWidth / avatarTexture.width;
                float sizeY = avatarMaxHeight / avatarTexture.height;
                float size = Mathf.Min(sizeX, sizeY);

                avatarImg.transform.localScale = new Vector2(avatarTexture.width * size, avatarTexture.height * size);
            }
        });
    }

    void SetCredits(int credits)
    {
        // "N0" groups digits and shows no decimals in the current culture, e.g. 12345 becomes
        // "12,345" under en-US, followed by the ≠ sign.
        coins.GetComponent<UILabel>().text = credits.ToString("N0", Localization.instance.CurrentCultureInfo) + "≠";
    }

    private void LinkUser2Fb()
    {
        MenuControllerBehaviour.instance.AvanceToMenu("MenuCreateAccount", false);
    }

    private void UpdatedFlagsPanel()
    { 
        Transform flagGrid = flagRoot.transform.FindChild("BanderaPanel/BanderaGrid");

        // Runs only while the grid has no children, so the buttons are built once for each menu
        // instance.
        if (flagGrid.transform.childCount == 0)
        {
            List<int> flags = GameInfo.instance.GameObjects.GetIdsByType("flag") as List<int>;
            showFlagsPanel = flags.Count > 0;

            int i = 1;
            foreach (int flagId in flags)
            {
                GameObject flagTemplate = Instantiate(Resources.Load("FlagSelection/FlagButton")) as GameObject;
                flagTemplate.name = "Bandera" + i;
                flagTemplate.transform.parent = flagGrid.transform;

                BackendGameObjectInfo goInfo = GameInfo.instance.GameObjects[flagId];
                string name = goInfo["name"] as string;
                string url = goInfo["url"] as string;
                string country = goInfo["country"] as string;

                // UpdatedFlagAvatar reads this country back when the button is pressed.
                flagTemplate.GetComponent<SerializableDictionary>().dictionaryConfig.Add(new SerializableDictionary.KeyValuePair("country", country));
                flagTemplate.GetComponent<UIDragPanelContents>().draggablePanel = flagRoot.transform.FindChild("BanderaPanel").GetComponent<UIDraggablePanel>();
                
                Transform flagTexture = flagTemplate.transform.FindChild("Texture");

               flagTexture.GetComponent<Texture2DCached>().CacheUrl(url, texture =>
               {
                   flagTexture.GetComponent<UITexture>().mainTexture = texture;
               });
                
                
                flagTexture.transform.localPosition = Vector3.zero;

                flagTemplate.transform.localScale = Vector3.one;
                flagTemplate.transform.localPosition = Vector3.one;

                i++;
            }

            // Refits the background once all the buttons have been added.
            flagRoot.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;
        }
    }

    private void showFlagsMenu(object sender)
    {
        // A null sender always hides the picker. A button opens it only if its dictionary holds
        // showFlagsMenu = "true" and flags exist; any other value hides it.
        if (sender == null)
        {
            flagRoot.SetActive(false);
        }
        else
        {
            GameObject buttonFlag = sender as GameObject;
            SerializableDictionary dictionary = buttonFlag.GetComponent<SerializableDictionary>();
            string flagMode = dictionary.Dictionary.ContainsKey("showFlagsMenu") ? dictionary.Dictionary["showFlagsMenu"] : null;

            flagRoot.SetActive("true".Equals(flagMode) && showFlagsPanel ? true : false);
        }
    }

    private void UpdatedFlagAvatar(object sender)
    {
        GameObject buttonFlag = sender as GameObject;
        SerializableDictionary dictionary = buttonFlag.GetComponent<SerializableDictionary>();
        string oldCountry = Account.instance.GetUserValue("country", string.Empty);
        string countryNew = dictionary.Dictionary.ContainsKey("country") ? dictionary.Dictionary["country"] : null;

        // If the button has no country, or repeats the current one, nothing changes, but the
        // picker still closes below.
        if (countryNew != null && countryNew != oldCountry)
        {
            Account.instance.SetUserValue("country", countryNew);

            // Flags are looked up by the progid "flag" plus the country, so the chosen flag shows
            // before the backend confirms.
            var goInfo = GameInfo.instance.GameObjects[string.Format("flag{0}", countryNew)];
            string url = goInfo["url"] as string;

            flag.GetComponent<Texture2DCached>().CacheUrl(url, texture =>
            {
                flag.GetComponent<UITexture>().mainTexture = texture;
            });

            BackendUserInfoData countryInfoData = new BackendUserInfoData("pais", countryNew, BackendUserInfoData.UserInfoType.STRING); 

            // Only a successful save sets the account flag, reloads it from Account.FlagURL and
            // loads the culture for the new country. On failure, the locally set country and the
            // shown flag are left as they are.
            BackendMethods.SetUserInfo(Account.instance.userid, countryInfoData, (bool ok, BackendResponse result) =>
            {
                if (ok)
                {
                    Account.instance.setFlag(countryNew);
                    flag.GetComponent<Texture2DCached>().CacheUrl(Account.instance.FlagURL, texture =>
                    {
                        if (texture != null) 
                            flag.GetComponent<UITexture>().mainTexture = texture;
                    });

                    Localization.instance.LoadCulture(null, countryNew);
                }
            });
        }

        showFlagsMenu(null);
    }
}
