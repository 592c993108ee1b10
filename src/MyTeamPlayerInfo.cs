/*
 * Popup that shows one team member's name, rounds, points, avatar and flag, and offers ban, leave
 * or promote actions. SaveData must run before the object is enabled, because OnEnable calls
 * ShowData, which reads the stored dictionary; OnDisable strips the shown values back out of the
 * labels. Which buttons appear, and how the shared ban button is labelled, depend on whether the
 * signed-in account is the captain and whether the shown player is that account. BanPlayer,
 * DeleteTeam and PromoteUser call backend team methods and, on success, close popups and reload
 * the team views under competitionsMenu.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CyteTec.Localization;

public class MyTeamPlayerInfo : MonoBehaviour {

    public GameObject competitionsMenu;

    private UILabel playerName;
    private UILabel playerRounds;
    private UILabel playerPoints;

    private GameObject playerAvatar;
    private GameObject playerFlag;

    private GameObject buttonBan;
    private GameObject buttonPromote;

    /// <summary>
    /// Set by SaveData and null until then. Keys read here: userId, teamId, captainId, userName,
    /// icon, userFlag, playerPoints, and optionally myRounds with totalRounds.
    /// </summary>
    private Dictionary<string,string> dataPlayer;
    private UITablePositioned buttonTable;

    private int userId;
    private int teamId;
    private int captainId;

    void Awake()
    {
        // Each path is relative to this object; if a child is missing, FindChild yields null and
        // the GetComponent or gameObject access throws, so Awake fails.
        playerName = transform.FindChild("infoFolder/playerName/Label").GetComponent<UILabel>();
        playerRounds = transform.FindChild("infoFolder/playerRounds/Label").GetComponent<UILabel>();
        playerPoints = transform.FindChild("infoFolder/playerPoints/Label").GetComponent<UILabel>();

        playerAvatar = transform.FindChild("infoFolder/playerAvatar").gameObject;
        playerFlag = transform.FindChild("infoFolder/playerFlag").gameObject;

        buttonBan = transform.FindChild("buttonsFolder/teamOptions/banButton/Button").gameObject;
        buttonPromote = transform.FindChild("buttonsFolder/teamOptions/promoteButton/Button").gameObject;
        buttonTable = transform.FindChild("buttonsFolder/teamOptions/").GetComponent<UITablePositioned>();

    }

    void OnEnable()
    {
        ShowData();
        // Asks the button table to lay itself out again after ShowData has switched the ban and
        // promote buttons on or off.
        buttonTable.repositionNow = true;
    }

    void OnDisable()
    {
        ClearData();
    }

    void ClosePopup()
    {
        MenuControllerBehaviour.instance.HidePopup();
    }

    private void ClearData()
    {
        // Removes the shown value from the label text instead of resetting the label, so any other
        // text in the label is kept; for example, "Ana" with userName "Ana" becomes empty.
        // userName and playerPoints must be present, or the lookup throws.
        playerName.text = playerName.text.Replace(dataPlayer["userName"], string.Empty);
        // The rounds label is only cleared when myRounds exists, the same case in which ShowData
        // wrote the "x/y" form.
        if (dataPlayer.ContainsKey("myRounds"))
        {
            playerRounds.text = playerRounds.text.Replace(dataPlayer["myRounds"] + "/" + dataPlayer["totalRounds"], string.Empty);
        }
        playerPoints.text = playerPoints.text.Replace(dataPlayer["playerPoints"], string.Empty);
        
    }

    /// <summary>
    /// Keeps a reference to the caller's dictionary rather than a copy. The three ids go through
    /// int.Parse, so a missing key or a non-numeric value throws here, before anything is shown.
    /// </summary>
    public void SaveData(Dictionary<string,string> dataPlayerToSave)
    {
        dataPlayer = dataPlayerToSave;
        userId = int.Parse(dataPlayer["userId"]);
        teamId = int.Parse(dataPlayer["teamId"]);
        captainId = int.Parse(dataPlayer["captainId"]);

    }

    private void ShowData()
    {
        // The avatar is fitted inside 220 by 310. The flag passes no bounds, so it is fitted to
        // its own current localScale.
        LoadImage(playerAvatar, dataPlayer["icon"],220,310);
        LoadImage(playerFlag, dataPlayer["userFlag"]);

        playerName.text = dataPlayer["userName"];


        // Without myRounds, both labels show "0" and playerPoints is not read here.
        if (dataPlayer.ContainsKey("myRounds"))
        {
            playerRounds.text = dataPlayer["myRounds"] + "/" + dataPlayer["totalRounds"];
            playerPoints.text = dataPlayer["playerPoints"];
        }
        else
        {
            playerRounds.text = "0";
            playerPoints.text = "0";
        }

        // Captain status compares the account's useridInt with captainId, while the self checks
        // below parse Account.instance.userid. Both are forms of the signed-in account's id.
        bool isCaptain = Account.instance.useridInt == captainId;

        // There are four cases. A captain viewing another player gets ban and promote. A captain
        // viewing themself gets the ban button relabelled as leave and no promote. A non-captain
        // viewing another player gets no buttons. A non-captain viewing themself gets leave only.
        if (isCaptain)
        {
            // Ban text and icon are written first and then overwritten in the self branch, so the
            // label always matches the branch that ran last.
            buttonBan.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("ban_player");
            buttonBan.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = "ExpelWhiteIcon";


            if (userId != int.Parse(Account.instance.userid))
            {
                buttonBan.SetActive(true);
                buttonPromote.SetActive(true);
                buttonPromote.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("promote_captain");
            }
            else
            {
                buttonBan.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("team_button_leave");
                buttonBan.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = "leaveTeamIcon";
                buttonBan.SetActive(true);
                buttonPromote.SetActive(false);
            }
        }else
        {
            if(userId != int.Parse(Account.instance.userid))
            {
                buttonBan.SetActive(false);
                buttonPromote.SetActive(false);
            }
            else
            {
                buttonBan.SetActive(true);
                buttonPromote.SetActive(false);
                buttonBan.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("team_button_leave");
                buttonBan.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = "leaveTeamIcon";
            }
        }
    }

    /// <summary>
    /// The ban button doubles as ban and leave, so the dialog is chosen from captain status and
    /// whether the shown player is the signed-in account. In each dialog, the Cancel action runs
    /// the team operation and Accept only closes all popups.
    /// </summary>
    void BanPlayer()
    {
        bool isCaptain = Account.instance.useridInt == captainId;
        // A present myRounds key blocks every team change. Only the notice below is shown.
        if (!dataPlayer.ContainsKey("myRounds"))
        {
            // A non-captain viewing another player matches none of these branches, so nothing
            // happens; ShowData hides the button in that case.
            if (isCaptain && userId != Account.instance.useridInt)
            {
                MessagePopupBehaviour.instance.Show("default", Localization.Localize("team_ban_player", new object[] { dataPlayer["userName"] }), (action) =>
                {
                    switch (action)
                    {
                        case MessagePopupActions.Accept:
                            MenuControllerBehaviour.instance.HideAllPopups();
                            break;
                        case MessagePopupActions.Cancel:
                            // Removes the shown player from the team by their userId. If the
                            // request fails, the popups stay open and the team is not reloaded.
                            BackendMethods.TeamLeave(userId, teamId, (boolResponse, dataResponse) =>
                            {
                                if (boolResponse)
                                {
                                    MenuControllerBehaviour.instance.HideAllPopups();
                                    competitionsMenu.transform.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().LoadMyTeam();
                                    MenuControllerBehaviour.instance.HideAllPopups();
                                }
                            });
                            break;
                    }
                }, "button_cancel", "ban_player");
            }else if(isCaptain && userId == Account.instance.useridInt){
                // When the captain leaves, the Cancel action deletes the whole team through
                // DeleteTeam.
                MessagePopupBehaviour.instance.Show("default", Localization.Localize("team_leave_captain"), (action) =>
                {
                    switch (action)
                    {
                        case MessagePopupActions.Accept:
                            MenuControllerBehaviour.instance.HideAllPopups();
                            break;
                        case MessagePopupActions.Cancel:
                            DeleteTeam();
                            break;
                    }
                }, "select_team_captain", "delete_team");
            }else if(!isCaptain && userId == Account.instance.useridInt){
                MessagePopupBehaviour.instance.Show("default", Localization.Localize("team_leave"), (action) =>
                {
                    switch (action)
                    {
                        case MessagePopupActions.Accept:
                            MenuControllerBehaviour.instance.HideAllPopups();
                            break;
                        case MessagePopupActions.Cancel:
                            // Here userId is the signed-in account's own id, so the account leaves
                            // the team.
                            BackendMethods.TeamLeave(userId, teamId, (boolResponse, dataResponse) =>
                            {
                                if (boolResponse)
                                {
                                    MenuControllerBehaviour.instance.HideAllPopups();
                                    competitionsMenu.transform.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().LoadMyTeam();
                                }
                            });
                            break;
                    }
                }, "button_cancel", "leave_team_button");
            }
        }
        else
        {
            MessagePopupBehaviour.instance.Show("default", Localization.Localize("not_avaliable_during_comp"), (action) =>
            {
                switch (action)
                {
                    case MessagePopupActions.Accept:
                        MenuControllerBehaviour.instance.HideAllPopups();
                        break;
                }
            }, "button_accept");
        }
    }

    /// <summary>
    /// Fits a downloaded texture inside maxW by maxH without enlarging it. A bound of 0 falls back
    /// to the icon's localScale at the time the callback runs, and because the scale is then
    /// rewritten, each later load is bounded by the size the previous one left. A null texture
    /// leaves the icon unchanged.
    /// </summary>
    private void LoadImage(GameObject icon, string urlImage,float maxW=0,float maxH=0)
    {
        icon.GetComponent<Texture2DCached>().SetUrl(urlImage, (imageTexture) =>
        {
            float maxWidth = maxW != 0 ? maxW : icon.transform.localScale.x; 
            float maxHeight = maxH != 0 ? maxH : icon.transform.localScale.y; 

            if (imageTexture != null)
            {
                float zoomWidth = imageTexture.width > maxWidth ? maxWidth / imageTexture.width : 1;
                float zoomHeight = imageTexture.height > maxHeight ? maxHeight / imageTexture.height : 1;
                // Worked example: with bounds 220 by 310, a 440 by 310 texture gives zoomWidth 0.5
                // and zoomHeight 1, since 310 is not greater than 310. The smaller factor, 0.5,
                // gives a scale of 220 by 155. The factor never exceeds 1.
                float zoomImage = Math.Min(zoomWidth, zoomHeight);

                icon.transform.localScale = new Vector3(imageTexture.width * zoomImage, imageTexture.height * zoomImage, 0f);

                icon.GetComponent<UITexture>().mainTexture = imageTexture;
            }
        });
    }

    /// <summary>
    /// Success needs both a true response and a "message" of "Ok". After that, all popups close and
    /// the competitions menu is set back to its team list.
    /// </summary>
    void DeleteTeam()
    {

        BackendMethods.TeamDelete(teamId, (boolResponse, dataResponse) =>
        {
            if (boolResponse)
            {
                string message = dataResponse.Response["message"] as string;
                if (message.Equals("Ok"))
                {
                    MenuControllerBehaviour.instance.HideAllPopups();
                    competitionsMenu.GetComponent<CompetitionsMenuBehaviour>().SetAllTeamCheck(true);
                    competitionsMenu.GetComponent<CompetitionsMenuBehaviour>().ShowTeams();
                }
            }
        });
    }

    /// <summary>
    /// Sends the "owner" value for the shown userId to TeamUpdate. On success, only the top popup
    /// is hidden rather than all popups, and the team content is reloaded.
    /// </summary>
    void PromoteUser()
    {

        string promtionString = "owner";
        string userIdString = userId.ToString();

        BackendMethods.TeamUpdate(teamId,promtionString,userIdString, (boolResponse, dataResponse) =>
        {
            if (boolResponse)
            {
                MenuControllerBehaviour.instance.HidePopup();
                competitionsMenu.transform.FindChild("MyTeamContent").GetComponent<MyTeamBehaviour>().LoadMyTeam();
            }
        });
    }
}
