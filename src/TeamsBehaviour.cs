/*
 * Shows either the my-position button or the create-team button, depending on whether the
 * signed-in user has a team. Both stay hidden until the reply arrives, and again on disable.
 * ConfigureButton is static and works through the instance that last ran Awake, so it fails if
 * none has.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamsBehaviour : MonoBehaviour {

    private GameObject myPosButton;
    private GameObject createTeamButton;

    private static TeamsBehaviour instance;

    void Awake()
    {
        InitButtons();
        instance = this;
    }

    void OnEnable()
    {
        ConfigureButton();
    }

    void InitButtons()
    {
        createTeamButton = transform.FindChild("Inner/NewTeamButton").gameObject;
        myPosButton = transform.FindChild("Inner/myPosButton").gameObject;
        ClearButtons();
    }

    public static void ConfigureButton()
    {
        instance.ClearButtons();
        // Finds the buttons again if the reference is null before the backend reply sets one of
        // them active.
        if (instance.myPosButton == null)
        {
            instance.InitButtons();
        }

        // If the request fails, both buttons stay hidden.
        BackendMethods.TeamGetMyTeams(Account.instance.useridInt, (myTeamsResponse, myTeamsResponseData) => {
            if (myTeamsResponse)
            {
                List<object> myTeamsList = myTeamsResponseData.Response["teams"] as List<object>;
                if (myTeamsList.Count != 0)
                {
                    instance.myPosButton.SetActive(true);
                }
                else
                {
                    instance.createTeamButton.SetActive(true);
                }
            }
        });
    }

    private void ClearButtons()
    {
        myPosButton.SetActive(false);
        createTeamButton.SetActive(false);
    }

    void OnDisable()
    {
        ClearButtons();
    }
}
