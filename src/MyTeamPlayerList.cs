/*
 * Fills this object with one row per team member, plus placeholder rows up to five in all. For
 * each member, Init asks the backend for user info and then, when a competition id is given, for
 * the member's points and round count. A row is parented here only when those replies arrive, so
 * member rows appear after Init returns, in reply order. Placeholders are added at once.
 * RemovePlayers destroys every child, and ShowInvitationPopup opens the InvitatePopup found under
 * the grandparent at Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyTeamPlayerList : MonoBehaviour {

    private GameObject invitatePopup;

	void Awake () {
        // Looked up two levels up the hierarchy. If that object is missing, Awake throws.
        invitatePopup = transform.parent.parent.FindChild("InvitatePopup").gameObject;
	}
	
	void Update () {
	
	}

    public void Init(List<object> listUsers, string competitionProgId, int totalRounds)
    {
        // The member count comes from the list before any reply, so placeholders depend only on
        // listUsers.Count.
        int teamSize = listUsers.Count;
        int captainId = -1;

        for (int i = 0; i < listUsers.Count; i++)
        {
            Dictionary<string, object> userData = listUsers[i] as Dictionary<string, object>;
            int userId = (int)userData["id"];
            string userName = userData["userName"] as string;
            bool isCaptain = (bool) userData["isOwner"];
            string avatarUrl = string.Empty;
            int points = 0;
            int playerRounds = 0;
            // After the loop, captainId holds the id of the last member flagged isOwner, or -1 if
            // none is flagged.
            captainId =  isCaptain ? userId : captainId;

            // The locals are declared inside the loop body, so each callback captures its own
            // member's values. If this request fails, no row is made for that member.
            BackendMethods.GetUserInfo(userId,Config.instance.CONCRETE_GAME_NAME,FB.AppId, (bool result, BackendResponse dataResponse) =>
            {
                if (result)
                {
                    Dictionary<string, object> data = dataResponse.Response["datos"] as Dictionary<string, object>;
                    avatarUrl = data["URLavatar"] as string;

                    // The row is instantiated here but parented only in the innermost branches
                    // below, after any competition lookups finish.
                    GameObject player = (GameObject)Instantiate(Resources.Load("CompetitionMenu/Player"));

                    string flagUrl = Account.GetFlagUrl(data["country"] as string);

                    // With no competition id, the row gets -1 for points, rounds and total rounds.
                    if (competitionProgId != string.Empty)
                    {
                        BackendMethods3.GetEntityObjects(userId, competitionProgId, (boolUserObject, dataUserObjects) =>
                        {
                            if (boolUserObject)
                            {
                                List<object> listUser = dataUserObjects.Response["objects"] as List<object>;
                                if (listUser.Count != 0)
                                {
                                    // Only the first object's amount is used. An empty list leaves
                                    // points at 0.
                                    points = (int)(listUser[0] as Dictionary<string, object>)["amount"];
                                }

                                // The rounds id prefixes "Round" and removes every "User". For
                                // example, "UserComp7" becomes "RoundUserComp7" and then
                                // "RoundComp7".
                                string originalRoundId = "Round" + competitionProgId;
                                originalRoundId = originalRoundId.Replace("User", string.Empty);
                                BackendMethods3.GetEntityObjects(userId, originalRoundId, (boolUser2Object, dataUserObjects2) =>
                                {
                                    if (boolUser2Object)
                                    {
                                        List<object> listUser2 = dataUserObjects2.Response["objects"] as List<object>;
                                        if (listUser2.Count != 0)
                                        {
                                            playerRounds = (int)(listUser2[0] as Dictionary<string, object>)["amount"];
                                        }
                                    }
                                    // This runs even when the second lookup fails. In that case
                                    // the row keeps the points already found and 0 rounds.
                                    player.GetComponent<MyTeamPlayerBehaviour>().Init(avatarUrl, userName, points, playerRounds, totalRounds, isCaptain, userId,flagUrl);
                                    player.transform.parent = transform;
                                    player.transform.localPosition = new Vector3(0f, 0f, 0f);
                                    player.transform.localScale = new Vector3(1f, 1f, 1f);

                                    gameObject.GetComponent<UITablePositioned>().repositionNow = true;
                                });

                            }
                            else
                            {
                                // If the points lookup fails, the row shows 0 points and 0 rounds.
                                player.GetComponent<MyTeamPlayerBehaviour>().Init(avatarUrl, userName, 0, 0, totalRounds, isCaptain, userId, flagUrl);
                                player.transform.parent = transform;
                                player.transform.localPosition = new Vector3(0f, 0f, 0f);
                                player.transform.localScale = new Vector3(1f, 1f, 1f);

                                gameObject.GetComponent<UITablePositioned>().repositionNow = true;
                            }
                        });
                    }
                    else
                    {
                        player.GetComponent<MyTeamPlayerBehaviour>().Init(avatarUrl, userName, - 1, - 1, - 1, isCaptain, userId, flagUrl);
                        player.transform.parent = transform;
                        player.transform.localPosition = new Vector3(0f, 0f, 0f);
                        player.transform.localScale = new Vector3(1f, 1f, 1f);

                        gameObject.GetComponent<UITablePositioned>().repositionNow = true;
                    }
                }
            });
        }
        // Adds nothing when the team already has five or more members. Invite slots appear only
        // when the signed-in account is the captain found above; otherwise empty slots appear.
        for (int i = teamSize; i < 5; i++)
        {
            var prefab = captainId == int.Parse(Account.instance.userid) ?
                "CompetitionMenu/invitePlayer" : "CompetitionMenu/noPlayer";

            GameObject player = (GameObject)Instantiate(Resources.Load(prefab));
            player.transform.parent = transform;
            player.transform.localPosition = new Vector3(0f, 0f, 0f);
            player.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        // Lays out the placeholders now. Each member row triggers its own re-layout when it is
        // attached.
        gameObject.GetComponent<UITablePositioned>().repositionNow = true;
    }

    public void RemovePlayers()
    {
        // Destroy takes effect at the end of the frame, so childCount and the indexes stay stable
        // during the loop and every child is reached.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    public void ShowInvitationPopup()
    {
        MenuControllerBehaviour.instance.ShowPopup(invitatePopup);
    }

}
