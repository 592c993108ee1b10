/*
 * Invites another player, found by user name, to the team shown in the sibling MyTeamContent
 * panel. Each enable rereads that team's name and id and clears the status message. InvitatePlayer
 * then chains three backend calls: a user search, a lookup of that user's teams, and the
 * invitation itself, sent only when the user belongs to no team. Every outcome is reported through
 * the same message label and background, with red text for refusals and errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;

public class InvitatePopupBehaviour : MonoBehaviour {

    UIInput lookForInput;
    string teamName;
    int teamId;
    GameObject redMessageBackGround;
    UILabel messageLabel;

    void Awake() {
        lookForInput = transform.FindChild("SearchPanel/SearchInput").GetComponent<UIInput>();
        // These reads need the MyTeamContent sibling under the same parent.
        teamName = transform.parent.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().GetTeamName();
        teamId = transform.parent.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().GetTeamId();
        messageLabel = transform.FindChild("messageLabel").GetComponent<UILabel>();
        redMessageBackGround = transform.FindChild("messageSprite").gameObject;
    }

    void OnEnable() {
        // The team name and id are read again on each opening, so an invitation uses the panel's
        // current team and not the one seen at Awake.
        teamName = transform.parent.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().GetTeamName();
        teamId = transform.parent.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().GetTeamId();
        messageLabel.text = string.Empty;
        messageLabel.color = Color.black;
        redMessageBackGround.SetActive(false);
    }

    public void InvitatePlayer() {

        // Surrounding spaces are trimmed so they do not affect the search.
        string userName = lookForInput.text.Trim();
        BackendMethods.FindUsers(userName, true, Config.instance.COMMUNITY, (boolResponse, dataResponse) => {
            if (boolResponse) {
                List<object> response = dataResponse.Response["users"] as List<object>;
                if (response.Count != 0) {
                    // Only the first user returned by the search is used.
                    Dictionary<string, object> dataPlayer = response[0] as Dictionary<string, object>;
                    string name = dataPlayer["username"] as string;
                    int id = (int)dataPlayer["id"];

                    BackendMethods.TeamGetMyTeams(id, (boolTeams, dataTeams) => {
                        if (boolTeams) {

                            List<object> teams = (List<object>)dataTeams.Response["teams"];

                            // An invitation is sent only to a user with no team.
                            if(teams.Count == 0) {
                                BackendMethods.TeamJoinInvitation(Account.instance.userid, Account.instance.UserName,
                                    teamId.ToString(), teamName,
                                    id, name,
                                    Config.instance.COMMUNITY, Config.instance.CONCRETE_GAME_NAME, (boolResponseInvitation, dataResponseInvitation) => {
                                        if (boolResponseInvitation) {
                                            int status = (int)dataResponseInvitation.Response["status"];

                                            // Status 0 confirms the invitation using the typed
                                            // name, and 1 reports a repeated invitation. Any other
                                            // status leaves the previous message unchanged.
                                            switch (status) {
                                                case 0:
                                                    messageLabel.text = Localization.Localize("team_invitation_sent", userName);
                                                    messageLabel.color = Color.black;
                                                    redMessageBackGround.SetActive(true);
                                                    break;
                                                case 1:
                                                    messageLabel.text = Localization.Localize("team_invitation_repeated");
                                                    messageLabel.color = Color.red;
                                                    redMessageBackGround.SetActive(true);
                                                    break;
                                            }
                                        } else {
                                            messageLabel.text = Localization.Localize("team_invitation_error");
                                            messageLabel.color = Color.red;
                                            redMessageBackGround.SetActive(true);
                                        }
                                    });
                            }else {
                                // Only the user's first team is checked. It is compared with this
                                // team's id to tell "already joined" apart from "in another team".
                                Dictionary<string, object> team = teams[0] as Dictionary<string, object>;
                                if((int)team["id"] == teamId) {
                                    messageLabel.text = Localization.Localize("team_invitation_already_joined");
                                }else {
                                    messageLabel.text = Localization.Localize("team_invitation_hasteam");
                                }
                                messageLabel.color = Color.red;
                                redMessageBackGround.SetActive(true);
                            }

                        } else {
                            messageLabel.text = Localization.Localize("team_invitation_error");
                            messageLabel.color = Color.red;
                            redMessageBackGround.SetActive(true);
                        }
                    });
                } else {
                    // An empty search result means no user matched the typed name.
                    redMessageBackGround.SetActive(true);
                    messageLabel.text = Localization.Localize("team_invitation_player_not_exist");
                    messageLabel.color = Color.red;
                }
            } else {
                messageLabel.text = Localization.Localize("team_invitation_error");
                messageLabel.color = Color.red;
                redMessageBackGround.SetActive(true);
            }
        });
    }

    void ClosePopup() {
        // Closing goes through the menu controller, which hides the current popup.
        MenuControllerBehaviour.instance.HidePopup();
    }
}
