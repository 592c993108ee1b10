/*
 * Runs the end-of-round screen for either online game mode. Awake binds the time label, plus two
 * extra result labels in quick mode only, and OnEnable shows those extra labels only for rooms of
 * more than four players. Activate plays the end sound, saves XP and starts a 45-second countdown
 * that Update shows as "00:ss". When the countdown runs out, Update calls the mode's PlayAgain
 * method itself. Both PlayAgain methods clear the reward icons, reset the game and player state,
 * return to the buy screen with a fresh timer and then hide this screen.
 */
using CyteTec.Localization;
using UnityEngine;

public class FinalRound : MonoBehaviour
{
    /// <summary>
    /// Seconds the end screen stays up before it moves on to the buy screen by itself.
    /// </summary>
    private const float MAX_TIME_AUTO_CLOSE = 45f;

    public GameObject gameplayController;
    public GameObject buyScreen;

    /// <summary>
    /// Holds the SFSController whose gameplayMode selects the quick or the classic path everywhere
    /// in this class.
    /// </summary>
    private GameObject sfsController;
    /// <summary>
    /// Set only in quick mode, so OnEnable treats a null value as meaning classic mode.
    /// </summary>
    private GameObject labelFails2;
    private GameObject labelSuceed2;
    private UILabel labelTimeRemain;
    private UILabel labelTextRemain;

    /// <summary>
    /// True between Activate and Desactivate; Update counts down only while it is set.
    /// </summary>
    private bool activeScreen;
    private float timeRemain = MAX_TIME_AUTO_CLOSE;

    public SoundConfig endSound;

    private void Awake()
    {
        activeScreen = false;
        sfsController = GameObject.Find("SFSTrivialManager");
        // Quick mode takes its labels from MenuEndGameQuick and also binds the second fail and
        // success labels; classic mode binds only the two time labels from MenuEndGameClassic.
        if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline")
        {
            labelTimeRemain = GameObject.Find("MenuEndGameQuick").transform.FindChild("labelsOthers").transform.FindChild("labelTimeRemain").GetComponent<UILabel>();
            labelTextRemain = GameObject.Find("MenuEndGameQuick").transform.FindChild("labelsOthers").transform.FindChild("labelTextTimeRemain").GetComponent<UILabel>();
            labelFails2 = GameObject.Find("MenuEndGameQuick").transform.FindChild("labelsOthers/labelFails2").gameObject;
            labelSuceed2 = GameObject.Find("MenuEndGameQuick").transform.FindChild("labelsOthers/labelSuceed2").gameObject;
        }
        else
        {
            labelTimeRemain = GameObject.Find("MenuEndGameClassic").transform.FindChild("labelsOthers").transform.FindChild("labelTimeRemain").GetComponent<UILabel>();
            labelTextRemain = GameObject.Find("MenuEndGameClassic").transform.FindChild("labelsOthers").transform.FindChild("labelTextTimeRemain").GetComponent<UILabel>();
        }
    }

    private void Update()
    {
        if (activeScreen)
        {
            timeRemain -= Time.deltaTime;
            string zero = string.Empty;
            // "F0" rounds, so any value below 9.5 prints as one digit and needs a leading zero.
            // For example, 7.3 prints as "07", while 9.6 already prints as "10".
            if (timeRemain < 9.5f)
            {
                zero = "0";
            }
            zero += timeRemain.ToString("F0");
            labelTimeRemain.text = "00:";
            labelTimeRemain.text += zero;
            // On expiry the screen acts as if the player chose to play again in the current mode.
            if (timeRemain <= 0)
            {
                if (sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline")
                {
                    PlayAgainQuick();
                }
                else
                {
                    PlayAgainClassic();
                }
                // Resets the timer and stops the countdown, so it cannot fire again before the
                // next Activate.
                timeRemain = MAX_TIME_AUTO_CLOSE;
                Desactivate();
            }
        }
    }

    private void OnEnable()
    {
        if (labelFails2 != null)
        {
            // The second row of result labels is shown only when the room holds more than four
            // players.
            if (sfsController.GetComponent<SFSController>().GetPlayersInRoom() <= 4)
            {
                labelFails2.SetActive(false);
                labelSuceed2.SetActive(false);
            }
            else
            {
                labelFails2.SetActive(true);
                labelSuceed2.SetActive(true);
            }
        }
    }

    public void PlayAgainClassic()
    {
        // Steps run in this order: clear the rewards, reset the game and player state, close the
        // popups, then open the buy screen with its timer at 0 and hide this screen. The
        // interstitial ad is shown last.
        RemoveRewards();
        gameplayController.GetComponent<ClassicTrivial>().ResetCounters();
        sfsController.GetComponent<SFSController>().ResetPlayers();
        MenuControllerBehaviour.instance.HideAllPopups();
        buyScreen.SetActive(true);
        // Passing 0 and then calling ResetCounter both set the buy screen's elapsed time to zero.
        buyScreen.GetComponent<MenuBuyingController>().ActivateBuyScreen(0);
        buyScreen.GetComponent<MenuBuyingController>().ResetCounter();
        gameObject.SetActive(false);
        MenuRootAdBehaviour.Instance.ShowNewInterstitial(null, 1f);
    }

    /// <summary>
    /// Does the same as PlayAgainClassic, but resets the quick-round controller instead of
    /// ClassicTrivial.
    /// </summary>
    public void PlayAgainQuick()
    {
        RemoveRewards();
        gameplayController.GetComponent<TrivialQuickRoundController>().ResetCounters();
        sfsController.GetComponent<SFSController>().ResetPlayers();
        MenuControllerBehaviour.instance.HideAllPopups();
        buyScreen.SetActive(true);
        buyScreen.GetComponent<MenuBuyingController>().ActivateBuyScreen(0);
        buyScreen.GetComponent<MenuBuyingController>().ResetCounter();
        gameObject.SetActive(false);
        MenuRootAdBehaviour.Instance.ShowNewInterstitial(null, 1f);
    }

    /// <summary>
    /// Starts the end screen. It plays the end sound, starts the countdown from the full 45
    /// seconds, runs the end-game recommendation check and saves the XP for the given competition.
    /// </summary>
    public void Activate(int idCompetition, string nameComp)
    {
        NGUITools.PlaySound(endSound.clip, endSound.volume, endSound.pitch);
        activeScreen = true;
        PopupRecommendationBehaviour.instance.CheckRecommendationEndGame();
        timeRemain = MAX_TIME_AUTO_CLOSE;
        sfsController.GetComponent<PointReward>().SaveXP(idCompetition, nameComp);

        // The notifications queue is switched on only if PerpetuousObjectBehaviour has one;
        // without it, this step is skipped.
        UTaskQueue notificationsQueue = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue");
        if (notificationsQueue != null)
        {
            notificationsQueue.taskQueue.On = true;
        }
    }

    private void RemoveRewards()
    {
        // Destroys each reward icon under ForegroundPanel/Rewards and asks the table to lay itself
        // out again.
        GameObject go = gameObject.transform.Find("ForegroundPanel/Rewards").gameObject;
        foreach (Transform child in go.transform)
        {
            Destroy(child.gameObject);
        }
        go.GetComponent<UITablePositioned>().repositionNow = true;
    }

    /// <summary>
    /// Only stops the countdown; it does not hide the screen.
    /// </summary>
    public void Desactivate()
    {
        activeScreen = false;
    }
}
