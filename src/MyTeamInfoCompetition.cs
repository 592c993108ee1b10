/*
 * Fills the competition panel of the team screen and handles its compete button. One Init overload
 * gives the empty state, hiding the button and progress bar. The other shows name, description,
 * award, points and a progress bar built from the start and end dates. Objects are looked up
 * lazily, so either Init works even if called before Awake. The loader calls SetNotPlayable and
 * SetGameURL after Init, and Compite reads them: a set URL opens the store page, otherwise a
 * not-playable team gets a message, otherwise the online menu opens in competition mode.
 */
using System;
using UnityEngine;

using Medalla;
using CyteTec.Localization;

public class MyTeamInfoCompetition : MonoBehaviour
{    
    private string name;
    private string description;
    private string award;
    private string gameURL;

    private int points;
    
    private UILabel lName, lDescription, lAward, lPoints, competitionAwardText;

    private CompetitionProgressBarBehaviour timeRemaining;
    private GameObject compiteButton, timeRemainingObject;

    private bool notPlayable = false;

    // ------------------------------------------------
    // Methods

    void Awake()
    {
        // lName being null marks that the lookups haven't run; both Init overloads use the same
        // check.
        if (lName == null)
        {
            LoadObjects();
        }
    }

    void LoadObjects()
    {
        // All lookups are under InfoContainer with fixed names; a missing child throws a
        // NullReferenceException here.
        lName =           transform.FindChild("InfoContainer/CompetitionName").GetComponent<UILabel>();
        lDescription =    transform.FindChild("InfoContainer/CompetitionDescription").GetComponent<UILabel>();
        lAward =          transform.FindChild("InfoContainer/CompetitionAmountText").GetComponent<UILabel>();
        lPoints =         transform.FindChild("InfoContainer/CompetitionPoints").GetComponent<UILabel>();
        
        // The progress bar component and its object are the same child. The object is toggled for
        // visibility, and the component gets the dates.
        timeRemaining =    transform.FindChild("InfoContainer/ComingCompetition").GetComponent<CompetitionProgressBarBehaviour>();
        timeRemainingObject = transform.FindChild("InfoContainer/ComingCompetition").gameObject;

        compiteButton = transform.FindChild("InfoContainer/ButtonCompite").gameObject; 

        competitionAwardText = transform.FindChild("InfoContainer/CompetitionAwardText").GetComponent<UILabel>();
    }


    /// <summary>
    /// Empty state with no competition.
    /// </summary>
    public void Init()
    {
        if (lName == null)
        {
            LoadObjects();
        }

        compiteButton.SetActive(false);
        timeRemainingObject.SetActive(false);
        // The award caption is cleared only here; the other Init doesn't restore it.
        competitionAwardText.text = string.Empty;
        
        SetCompetitionName(string.Empty);
        SetCompetitionDescription(string.Empty);
        SetCompetitionAward(string.Empty);
        SetCompetitionPoints(-1);
    }


    public void Init(string compName, string compDescr, string compAward, int compPoints, DateTime initTime, DateTime endTime)
    {
        if (lName == null)
        {
            LoadObjects();
        }

        compiteButton.SetActive(true);
        timeRemainingObject.SetActive(true);

        SetCompetitionName(compName);
        SetCompetitionDescription(compDescr);
        SetCompetitionAward(compAward);
        SetCompetitionPoints(compPoints);
        timeRemaining.Init(initTime, endTime);
    }

    // ------------------------------------
    // Set methods

    public void SetCompetitionName(string compName)
    {
        name = compName;
        // Name and description are passed through Localization as keys, while the award text is
        // shown as given.
        lName.text = Localization.Localize(name);
    }

    public void SetCompetitionDescription(string compDescr)
    {
        description = compDescr;
        lDescription.text = Localization.Localize(description);
    }

    public void SetCompetitionAward(string compAward)
    {
        award = compAward;
        lAward.text = award;
    }

    public void SetCompetitionPoints(int compPoints)
    {
        points = compPoints;
        // -1 means no points to show, as in the empty state, so the label is blanked rather than
        // showing "-1".
        if(points == -1)
        {
            lPoints.text = string.Empty;
        }
        else
        {
            lPoints.text = Localization.Localize("competition_points", compPoints.ToString());
        }
    }
    
    public void Compite()
    {
        // A store URL takes precedence over the playable check, so the online menu is only reached
        // when no URL is set.
        if (String.IsNullOrEmpty(gameURL))
        {
            if (notPlayable)
            {
                MessagePopupBehaviour.instance.Show(
                    "default",
                    Localization.Localize("team_needs_players"),
                    (MessagePopupActions action) => {
                        
                                switch(action)
                                {
                                    case MessagePopupActions.Accept:
                                        MenuControllerBehaviour.instance.HidePopup();
                                        break;
                                }
                            },
                    "button_accept");
                    
            }
            else
            {                
                // Both branches set the competition flag to "true" and open OnlineMenu; the check
                // only avoids Dictionary.Add throwing on an existing key.
                if (!Config.instance.configureGamePlay.ContainsKey("competition"))
                {
                    Config.instance.configureGamePlay.Add("competition", "true");
                    MenuControllerBehaviour.instance.AvanceToMenu("OnlineMenu");
                }
                else
                {
                    Config.instance.configureGamePlay["competition"] = "true";
                    MenuControllerBehaviour.instance.AvanceToMenu("OnlineMenu");
                }
            }
        }
        else
        {
            Application.OpenURL(gameURL);        
        }
    }

    public void SetGameURL(string gameUrl)
    {
        gameURL = gameUrl;        
    }

    public void SetNotPlayable(bool notPlayable)
    {
        this.notPlayable = notPlayable;
    }
}
