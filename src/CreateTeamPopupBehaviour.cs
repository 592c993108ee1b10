/*
 * Runs the team creation popup: picking a flag, entering a name, checking eligibility and cost,
 * and creating the team on the backend. OnEnable reloads the price and the level requirement from
 * game config, builds the flag grid once, resets the chosen flag to the account flag, and may at
 * once cover the popup with an anonymous or level gate. Create checks the name against a blacklist
 * and the player's credits. It then asks the backend whether the player already has a team before
 * calling CreateTeamBackendCall. On success it raises the static event for list rows, charges
 * non-VIP players, and raises the instance event once the player accepts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;
using NvUtil.Blacklist;

public class CreateTeamPopupBehaviour : MonoBehaviour {
    public static CreateTeamPopupBehaviour instance;
    UIInput lookForInput;
    UILabel createTeamLabel;
    UILabel titlePopup;
    UILabel inputTextLabel;

    GameObject flagRoot;
    GameObject flag;
    GameObject playerAvatar;
    private bool showFlagsPanel;

    /// <summary>
    /// Defaults to 50. OnEnable replaces it from config, and the same value is used for the button
    /// text, the credit check and the charge.
    /// </summary>
    private int price = 50;
    public delegate void OnTeamCreationSuceed();
    /// <summary>
    /// Subscribed in Awake to TeamsBehaviour.ConfigureButton. It is raised only after the success
    /// popup is accepted.
    /// </summary>
    public event OnTeamCreationSuceed onTeamCreationSuceed;
    /// <summary>
    /// Static, so any listener hears it whatever the popup instance. It is raised as soon as the
    /// backend reports success.
    /// </summary>
    public static event Action onTeamCreation;

    /// <summary>
    /// URL of the chosen flag. Create sends it as the only team property.
    /// </summary>
    private string teamFlag;

    public int Price {
        get { return price;}
    }

    void Awake() {
        lookForInput = transform.FindChild("Popup/Folder/InputCreateTeamPanel/CreateInput").GetComponent<UIInput>();
        flagRoot = transform.FindChild("Popup/BanderaRoot").gameObject;
        flag = transform.FindChild("Popup/Bandera/Texture").gameObject;
        playerAvatar = transform.FindChild("Popup/Folder/avatarPlayer").gameObject;
        createTeamLabel = transform.FindChild("Popup/Folder/createamButton/Label").GetComponent<UILabel>();
        titlePopup = transform.FindChild("Popup/Folder/titlePopup").GetComponent<UILabel>();
        inputTextLabel = transform.FindChild("Popup/Folder/InputCreateTeamPanel/CreateInput/Label").GetComponent<UILabel>();
        // Subscribed in Awake, so the handler is added once for the lifetime of this component.
        onTeamCreationSuceed += TeamsBehaviour.ConfigureButton;
    }

    void OnEnable() {
        BackendGameObjectInfo backendGameObjectInfoPrice = GameInfo.instance.GameObjects["team_creation_price"];
        if (backendGameObjectInfoPrice != null) {
            var rawConfigValue = backendGameObjectInfoPrice["config"] as string;
            // The current price is passed as the fallback, so a missing config object keeps the
            // previous value.
            price = rawConfigValue.toInt(price);
        }

        // The flag chooser starts hidden. Once the grid has children, UpdatedFlagsPanel skips its
        // body on later enables, so showFlagsPanel keeps the true set here.
        showFlagsPanel = true;
        showFlagsMenu(null);
        UpdatedFlagsPanel();
        // Each opening resets the chosen flag to the account's own flag, discarding an earlier
        // pick.
        teamFlag = Account.instance.FlagURL;
        string btnCreateTeamLoc = string.Empty;
        // VIP players get a different button text key. Both keys receive the price as an argument.
        if (Account.instance.IsVIP)
        {
            btnCreateTeamLoc = "Crear";
        }
        else
        {
            btnCreateTeamLoc = "button_create_team";
        }
        createTeamLabel.text = Localization.Localize(btnCreateTeamLoc, price);

        titlePopup.text = Localization.Localize("create_team_popup");
        inputTextLabel.text = Localization.Localize("create_team_input");

        flag.GetComponent<Texture2DCached>().CacheUrl(teamFlag, (texture) => {
            flag.GetComponent<UITexture>().mainTexture = texture;
            
        });

        playerAvatar.GetComponent<Texture2DCached>().CacheUrl(Account.instance.AvatarURL,(textureAvatar => {
            playerAvatar.GetComponent<UITexture>().mainTexture = textureAvatar;
        }));
        
        //Default requirement value (config value could override it)
        BackendGameObjectInfo backendGameObjectInfoLevelRequired = GameInfo.instance.GameObjects["level_required_team"];
        // Same level gate as the team list rows, defaulting to 5 unless config overrides it.
        var requiredLevel = 5;
        if (backendGameObjectInfoLevelRequired != null) {
            var rawConfigValue = backendGameObjectInfoLevelRequired["config"] as string;
            requiredLevel = rawConfigValue.toInt(requiredLevel);
        }

        if (Backend.instance.IsAnonymous()) {
            MessagePopupPredefined.ShowJoinInCreateTeam(true);
        } else if (!Account.instance.IsVIP && Account.instance.level < requiredLevel) {
            // Whatever the player chooses, all popups are hidden, this one included, so a blocked
            // player cannot continue creating.
            MessagePopupBehaviour.instance.Show("default", Localization.Localize("PremiumText", requiredLevel.ToString()), action => {                    
                    MenuControllerBehaviour.instance.HideAllPopups();
                }, "button_accept", null, null, null, true);
        }
        

    }

    public void ClosePopUp() {
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Runs the checks in order: a blacklisted name is refused first, then a non-VIP player short
    /// of credits is refused. For example, 40 credits against a price of 50 is refused. Only then
    /// is the backend asked about the player's current teams.
    /// </summary>
    public void Create() {

        string nameTeam = lookForInput.text;
        BlackList blackList = PerpetuousObjectBehaviour.Instance.GetComponent<BlackListBehaviour>().BlackList;

        if (blackList.IsMatch(nameTeam)) {
            MessagePopupBehaviour.instance.Show("default", Localization.Localize("TeamCreationFailedName"),
                action => {
                    switch (action) {
                        case MessagePopupActions.Accept:
                            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                            break;
                    }
                }, "button_accept");
        } else if (!Account.instance.IsVIP && Account.instance.Credits < price) {
                MessagePopupPredefined.ShowWhenNoToros();
        } else {

            List<string> properties = new List<string>();
            // The flag URL is the only property sent with the new team.
            properties.Add(teamFlag);

            // An empty team list leads to creation, and any existing team shows the has-team
            // popup. If the call fails, nothing is shown.
            BackendMethods.TeamGetMyTeams(Account.instance.useridInt, (myTeamsResponse, myTeamsResponseData) => {
                if (myTeamsResponse) {

                    List<object> teams = myTeamsResponseData.Response["teams"] as List<object>;

                    if (teams.Count == 0) {
                        CreateTeamBackendCall(nameTeam, properties);
                    }else {
                        ShowHasTeamPopup();
                    }
                }
            });
        }
    }

    public void ShowHasTeamPopup() {
        MessagePopupBehaviour.instance.Show("default", Localization.Localize("player_has_team"),
        action => {
            switch (action) {
                case MessagePopupActions.Accept:
                        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                        break;
            }
        }, "button_accept");
    }

    /// <summary>
    /// The player's id is parsed from its string form for this call. The description argument is
    /// sent empty.
    /// </summary>
    public void CreateTeamBackendCall(string nameTeam, List<string> properties) {

        BackendMethods3.TeamCreate(int.Parse(Account.instance.userid), nameTeam, string.Empty, Config.instance.COMMUNITY,
            properties, (result, data) => {
                if (result) {                    
                    // The null check matters because the static event has no subscribers while no
                    // team rows exist.
                    if (onTeamCreation != null)
                        onTeamCreation();                    

                    // Credits are deducted locally only after the backend reports success, and VIP
                    // players are not charged.
                    if(!Account.instance.IsVIP)
                        Account.instance.SubCredits(price);

                    MessagePopupBehaviour.instance.Show("default", Localization.Localize("TeamCreationSuceed", nameTeam),
                        action => {
                            switch (action) {
                                case MessagePopupActions.Accept:
                                    // Accepting raises the instance event, then closes the message
                                    // and this popup, in that order.
                                    onTeamCreationSuceed();
                                    MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                                    ClosePopUp();
                                    break;
                            }
                        }, "button_accept");
                } else {
                    // Error code 5 is reported as a duplicate team name. Any other failure gets
                    // the generic message.
                    if (data.Error.code == 5) {
                        MessagePopupBehaviour.instance.Show("default", Localization.Localize("TeamCreationFailedDuplicateName"),
                            action => {
                                switch (action) {
                                    case MessagePopupActions.Accept:
                                        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                                        break;
                                }
                            }, "button_accept");
                    } else {
                        MessagePopupBehaviour.instance.Show("default", Localization.Localize("TeamCreationFailed"),
                            action => {
                                switch (action) {
                                    case MessagePopupActions.Accept:
                                        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                                        break;
                                }
                            }, "button_accept");
                    }
                }
            });

    }

    /// <summary>
    /// Builds the flag chooser only when the grid has no children, so it is filled once per popup
    /// lifetime. Each flag game object gets an instance of the TeamFlag prefab named Bandera1,
    /// Bandera2 and so on. Each instance is parented to the grid, tagged with its country and
    /// linked to the draggable panel. Its texture is requested asynchronously.
    /// </summary>
    void UpdatedFlagsPanel() {
        Transform flagsGrid = flagRoot.transform.FindChild("BanderaPanel/BanderaGrid");

        if (flagsGrid.transform.childCount == 0) {
            List<int> idsFlags = GameInfo.instance.GameObjects.GetIdsByType("flag") as List<int>;
            // With no flags, showFlagsPanel stays false, so showFlagsMenu never opens an empty
            // chooser.
            showFlagsPanel = idsFlags.Count > 0 ? true : false;
            int count = 1;

            foreach (var id in idsFlags) {
                GameObject panelTemp = Instantiate(Resources.Load("CompetitionMenu/TeamFlag")) as GameObject;
                panelTemp.name = "Bandera" + count;
                // The parent is set before the scale and position, so those values are relative to
                // the grid.
                panelTemp.transform.parent = flagsGrid.transform;
                panelTemp.transform.localScale = Vector3.one;
                panelTemp.transform.localPosition = new Vector3(1, 1, -1);
                BackendGameObjectInfo flagInfo = GameInfo.instance.GameObjects[id];
                string flagName = flagInfo["name"] as string;
                string flagUrl = flagInfo["url"] as string;
                string flagCountry = flagInfo["country"] as string;
                // UpdatedFlagAvatar reads this country entry back when the flag is picked.
                panelTemp.GetComponent<SerializableDictionary>().dictionaryConfig.Add(new SerializableDictionary.KeyValuePair("country", flagCountry));
                panelTemp.GetComponent<UIDragPanelContents>().draggablePanel = flagRoot.transform.FindChild("BanderaPanel").GetComponent<UIDraggablePanel>();

                Transform flagTexture = panelTemp.transform.FindChild("Texture");

                flagTexture.GetComponent<Texture2DCached>().CacheUrl(flagUrl, (texture) => {
                    flagTexture.GetComponent<UITexture>().mainTexture = texture;

                });
                flagTexture.transform.localPosition = Vector3.zero;
                count++;
            }
            // Asks the background stretcher to resize once the grid is filled.
            flagRoot.transform.FindChild("Background").GetComponent<UIGameObjectStrech>().repositionNow = true;

        }

    }

    /// <summary>
    /// A null sender always closes the chooser. Otherwise the chooser opens only when the sender's
    /// dictionary has "showFlagsMenu" set to "true" and flags exist.
    /// </summary>
    void showFlagsMenu(object sender) {
        if (sender == null) {
            flagRoot.SetActive(false);
            return;
        }
        GameObject senderObject = sender as GameObject;

        SerializableDictionary options = senderObject.GetComponent<SerializableDictionary>();
        var isInputField = options.Dictionary.ContainsKey("showFlagsMenu") ? options.Dictionary["showFlagsMenu"] : null;

        flagRoot.SetActive(isInputField.Equals("true") && showFlagsPanel ? true : false);
    }

    /// <summary>
    /// Reads the picked flag's country and looks up the game object keyed "flag" plus that country;
    /// a country "XX" would look up "flagXX". Its URL becomes teamFlag, the preview texture is
    /// requested, and the chooser closes.
    /// </summary>
    void UpdatedFlagAvatar(object sender) {
        GameObject senderObject = sender as GameObject;

        SerializableDictionary options = senderObject.GetComponent<SerializableDictionary>();
        var country = options.Dictionary.ContainsKey("country") ? options.Dictionary["country"] : null;

        BackendGameObjectInfo flagInfo = GameInfo.instance.GameObjects["flag" + country];
        teamFlag = flagInfo["url"] as string;

        flag.GetComponent<Texture2DCached>().CacheUrl(teamFlag, (texture) => {
            flag.GetComponent<UITexture>().mainTexture = texture;
        });

        showFlagsMenu(null);
    }
}
