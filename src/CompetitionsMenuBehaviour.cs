/*
 * Switches the competition menu between a my-team panel and an all-teams panel using two tab
 * checkboxes, and opens the team creation popup. Each enable shows the my-team panel and sets up
 * the shared top bar and HUD. Each disable hides both panels and re-checks the my-team tab, so the
 * next opening starts with the tab and the panel in agreement.
 */
using UnityEngine;

public class CompetitionsMenuBehaviour : MonoBehaviour {

    GameObject teamsContent;
    GameObject myTeam;
    GameObject createTeamPopup;  
    UICheckbox myTeamCheck;
    UICheckbox allTeamsCheck;

    void Awake() {
        teamsContent = transform.FindChild("TeamsContent").gameObject;
        myTeam = transform.FindChild("MyTeamContent").gameObject;
        myTeamCheck = transform.FindChild("BackPanel/Folder/Tabs/MyTeamButton").GetComponent<UICheckbox>();
        allTeamsCheck = transform.FindChild("BackPanel/Folder/Tabs/Teams").GetComponent<UICheckbox>();
        createTeamPopup = transform.FindChild("CreateTeamPopup").gameObject;
    }

    void Start() {
        teamsContent.SetActive(false);
        myTeam.SetActive(true);
    }

    void OnDisable() {
        teamsContent.SetActive(false);
        myTeam.SetActive(false);
        // Re-checking this tab matches the my-team panel that OnEnable shows next time.
        SetMyTeamCheck(true);
    }

    void OnEnable() {
        teamsContent.SetActive(false);
        myTeam.SetActive(true);
        ToroBarBehaviour.Instance.SetEnable(true);
        HUDBehaviour.instance.SetMiniprofileActive(false);
        HUDBehaviour.instance.SetBackButtonActive(BackButtonType.Back, true);
    }

    public void SetAllTeamCheck(bool status) {
        allTeamsCheck.isChecked = status;
    }

    public void SetMyTeamCheck(bool status) {
        myTeamCheck.isChecked = status;
    }

    /// <summary>
    /// The my-team checkbox alone decides the result. When it is unchecked, the all-teams list is
    /// shown; when it is checked, the player's own team is shown.
    /// </summary>
    public void SwitchMyTeamAndAllTeams() {
        if (!myTeamCheck.isChecked)
            ShowTeams();
        else
            ShowMyTeam();
    }

    public void ShowTeams() { 
        teamsContent.SetActive(true);
        myTeam.SetActive(false);
    }

    public void ShowMyTeam() {       
        teamsContent.SetActive(false);
        myTeam.SetActive(true);
    }

    public void CreateTeam() {
        // The popup is shown through the menu controller and not activated directly.
        MenuControllerBehaviour.instance.ShowPopup(createTeamPopup);
    }
}
