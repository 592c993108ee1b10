/*
 * Displays one team row in a competition team list and lets the player ask to join that team.
 * Awake caches the row's child labels and objects by hierarchy path and subscribes to the static
 * team-creation event, which OnDestroy removes. Init then fills the row and stores the team name
 * and id, which ShowJoinPetition later sends to the backend. A join request passes through a level
 * gate, a confirmation popup and a backend call whose status code picks one of three follow-up
 * popups. When the player creates a team elsewhere, each subscribed row switches to the has-team
 * state.
 */
using System;
using UnityEngine;
using CyteTec.Localization;

public class CompetitionTeamListItem : MonoBehaviour {

    UILabel lTrophyAmount;
    UILabel lTeamName;
    UILabel lTeamPoints;
    UILabel lJoinTeam;
    UILabel labelButtonJoin;
    MultiLabel lTeamPos;
    GameObject objectTeamStatus;
    GameObject objectTeamIcon;

    int pos;
    int trohpies;
    int points;
    /// <summary>
    /// Kept from Init so the join confirmation text and the join request can refer to this row's
    /// team.
    /// </summary>
    string name;
    string id;

    /// <summary>
    /// Bounding box for the team icon. SetTeamIcon shrinks larger textures to fit inside it and
    /// never enlarges smaller ones.
    /// </summary>
    float maxAvatarWidth = 91.0f;
    float maxAvatarHeight = 77.5f;

    /// <summary>
    /// Every lookup uses a fixed child path, so the prefab hierarchy must keep these names for the
    /// later GetComponent calls to find anything.
    /// </summary>
    void Awake() {
        objectTeamStatus = transform.FindChild("TeamStatus").gameObject;
        objectTeamIcon = transform.FindChild("teamIcon").gameObject;
        lTeamPos = transform.FindChild("TeamPos").GetComponent<MultiLabel>();
        lTrophyAmount = transform.FindChild("trophyAmount").GetComponent<UILabel>();
        lTeamName = transform.FindChild("TeamName").GetComponent<UILabel>();
        lTeamPoints = transform.FindChild("TeamPoints").GetComponent<UILabel>();
        lJoinTeam = objectTeamStatus.transform.FindChild("InfoText").GetComponent<UILabel>();
        labelButtonJoin = objectTeamStatus.transform.FindChild("ButtonJoin/Button/Label").GetComponent<UILabel>();
        // The handler is added here and removed in OnDestroy, so the static event does not keep
        // calling a destroyed row.
        CreateTeamPopupBehaviour.onTeamCreation += OnPlayerJoinTeam;
    }

    void OnDestroy() {
        // This removal is needed because the event is static and outlives this component.
        CreateTeamPopupBehaviour.onTeamCreation -= OnPlayerJoinTeam;
    }

    /// <summary>
    /// Fills every display field, then sets the join area. When hasTeam is true, an info text
    /// replaces the join button. Otherwise the member count decides: members = 4 shows the join
    /// button, and members = 5 or more shows a "team is full" notice in place of the button.
    /// </summary>
    public void Init(int teamPos, int teamTrophies, string teamName, string teamIcon, int teamPoints, string teamID, bool hasTeam, int members) {
        SetTeamPos(teamPos);
        SetTeamTrophies(teamTrophies);
        SetTeamName(teamName);
        SetTeamIcon(teamIcon);
        SetTeamPoints(teamPoints);
        id = teamID;

        if (hasTeam) {
            objectTeamStatus.transform.FindChild("InfoText").gameObject.SetActive(true);
            objectTeamStatus.transform.FindChild("ButtonJoin").gameObject.SetActive(false);
            lJoinTeam.text = Localization.Localize("player_has_team");
            // The text colour is parsed from an ARGB hex string by the shared colour serializer.
            lJoinTeam.color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize("FF173454");
        }

        // This is the exact complement of the branch above, so exactly one of the two runs.
        if (!hasTeam) {
            if(members < 5) {
                objectTeamStatus.transform.FindChild("InfoText").gameObject.SetActive(false);
                objectTeamStatus.transform.FindChild("ButtonJoin").gameObject.SetActive(true);
                labelButtonJoin.text = Localization.Localize("team_join_button");
            } else {
                objectTeamStatus.transform.FindChild("InfoText").gameObject.SetActive(true);
                lJoinTeam.text = Localization.Localize("team_is_full");
                lJoinTeam.color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize("FF970202");
                objectTeamStatus.transform.FindChild("ButtonJoin").gameObject.SetActive(false);
            }
        }

    }

    public void SetTeamPos(int teamPos) {
        pos = teamPos;
        // -1 means unknown and is shown as "?". Any other value, including other negatives, is
        // printed as is.
        lTeamPos.text = pos != -1 ? pos.ToString() : "?";
    }

    public void SetTeamTrophies(int teamTrophies) {
        lTrophyAmount.text = teamTrophies != -1 ?  teamTrophies.ToString() : "?";
    }

    public void SetTeamName(string teamName) {
        name = teamName;
        lTeamName.text = teamName;
    }

    public void SetTeamPoints(int teamPoints) {
        points = teamPoints;
        lTeamPoints.text = points != -1 ? points.ToString() : "?";
    }

    public void SetTeamIcon(string teamIcon) {
        // The texture arrives through a callback, so the size and texture are applied only when
        // loading finishes. The smaller of the two ratios keeps the aspect. For example, a 182×100
        // texture gives ratioW 91/182 = 0.5 and ratioH 77.5/100 = 0.775, so it is scaled by 0.5 to
        // 91×50. A 50×40 texture keeps both ratios at 1 and stays 50×40.
        objectTeamIcon.GetComponent<Texture2DCached>().SetUrl(teamIcon, (avatarTexture) => {
            if (avatarTexture != null) {
                float ratioW = avatarTexture.width > maxAvatarWidth ? maxAvatarWidth / avatarTexture.width : 1;
                float ratioH = avatarTexture.height > maxAvatarHeight ? maxAvatarHeight / avatarTexture.height : 1;
                float scale = Math.Min(ratioW, ratioH);
                // The callback may run after the row is destroyed. Unity's overloaded null
                // comparison on this and gameObject catches that, and the update is skipped.
                if (this != null && gameObject != null && objectTeamIcon != null) {
                    objectTeamIcon.transform.localScale = new Vector3(avatarTexture.width * scale, avatarTexture.height * scale, 0.0f);
                    objectTeamIcon.GetComponent<UITexture>().mainTexture = avatarTexture;
                }
            }
        });
    }

    /// <summary>
    /// Picks one of three outcomes. An anonymous account gets a sign-up prompt. A non-VIP player
    /// below the required level gets a premium notice. For example, level 3 against the default 5
    /// gets the notice. Everyone else gets a confirmation popup that sends the join request.
    /// </summary>
    public void ShowJoinPetition() {

        //Default requirement value (config value could override it)
        BackendGameObjectInfo backendGameObjectInfoLevelRequired = GameInfo.instance.GameObjects["level_required_team"];
        // Default required level. It is replaced when the "level_required_team" game object
        // exists, and the current value is passed to toInt as the fallback.
        var requiredLevel = 5;
        if (backendGameObjectInfoLevelRequired != null) {
            var rawConfigValue = backendGameObjectInfoLevelRequired["config"] as string;
            requiredLevel = rawConfigValue.toInt(requiredLevel);
        }
        if (Backend.instance.IsAnonymous()) {
            MessagePopupPredefined.ShowJoinAtJoinTeam(true);
        } else if (!Account.instance.IsVIP && Account.instance.level < requiredLevel) {
                // The notice's Accept action only closes the popup.
                MessagePopupBehaviour.instance.Show("default", Localization.Localize("PremiumText", requiredLevel.ToString()), action => {
                    switch (action) {
                        case MessagePopupActions.Accept:
                            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                            break;
                    }
                }, "button_accept", null, null, null, true);
        } else {
            MessagePopupBehaviour.instance.Show("default", Localization.Localize("SendJoinRequest", name),
                action => {
                    switch (action) {
                        case MessagePopupActions.Accept:
                            // The request carries the player's id and name with this row's stored
                            // id and name, so Init must have run first.
                            BackendMethods.TeamJoinRequest(Account.instance.userid, Account.instance.UserName,
                                id, name,
                                Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, (responseBool, dataResponse) => {
                                    if (responseBool) {
                                        // A status of 0 means the request was recorded, 1 means it
                                        // was already sent, and any other value shows a generic
                                        // message. If the call itself fails, no popup is shown.
                                        int status = (int)dataResponse.Response["status"];

                                        switch (status) {
                                            case 0:
                                                ShowGoodLuckPopup();
                                                break;
                                            case 1:
                                                ShowAlreadySentPopup();
                                                break;
                                            default:
                                                ShowUps();
                                                break;

                                        }
                                    }
                                });
                            break;
                        case MessagePopupActions.Cancel:
                            MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                            break;
                    }
                }, "button_accept", "button_cancel");
        }
    }

    /// <summary>
    /// The three result popups share one pattern: a single accept button that closes the popup.
    /// </summary>
    public void ShowGoodLuckPopup() {
        MessagePopupBehaviour.instance.Show("default", Localization.Localize("GoodLuckRequestSent"),
            action => {
                switch (action) {
                    case MessagePopupActions.Accept:
                        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                        break;
            }
        }, "button_accept");
    }

    public void ShowAlreadySentPopup() {
        MessagePopupBehaviour.instance.Show("default", Localization.Localize("AlreadySentThisRquest"),
            action => {
                switch (action) {
                    case MessagePopupActions.Accept:
                        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                        break;
                }
            }, "button_accept");
    }

    public void ShowUps() {
        MessagePopupBehaviour.instance.Show("default", Localization.Localize("Ups"),
            action => {
                switch (action) {
                    case MessagePopupActions.Accept:
                        MessagePopupBehaviour.instance.Hide(MessagePopupActions.Close);
                        break;
                }
            }, "button_accept");
    }

    /// <summary>
    /// Applies the same has-team state as Init's hasTeam branch when a team creation succeeds, so
    /// open rows stop offering the join button.
    /// </summary>
    void OnPlayerJoinTeam() {
        objectTeamStatus.transform.FindChild("InfoText").gameObject.SetActive(true);
        objectTeamStatus.transform.FindChild("ButtonJoin").gameObject.SetActive(false);
        lJoinTeam.text = Localization.Localize("player_has_team");
        lJoinTeam.color = ColourSerializer.Instance(ColourSerializer.ColourFormat.HEX_ARGB).Deserialize("FF173454");
    }
}
