/*
 * Runs the ticket-buying screen shown before an online match. Ticket and credit counts come from
 * Account.instance; price buttons are labelled from the "cardstoplay" game objects, and
 * UpdateBalace buys tickets with credits through the backend. A 45-second inactivity timer warns
 * the player once at five seconds left and exits to the previous menu when it expires. EnterToWait
 * hands the elapsed time to the waiting screen, and the waiting screen hands it back through
 * ActivateBuyScreen if the player leaves. As a result, the timer keeps counting across both
 * screens.
 */
using System;
using System.Collections.Generic;
using CyteTec.Localization;
using UnityEngine;

public class MenuBuyingController : MonoBehaviour
{
    /// <summary>
    /// Credit balance read when the screen is enabled; it is used only to fill torosLabel.
    /// </summary>
    int toros;
    public GameObject torosLabel;
    public GameObject ticketsAmountLabel;
    public GameObject sfsController;
    private GameObject gMenuWaiting;
    private GameObject gameplayScreen;
    /// <summary>
    /// Makes sure the inactivity warning pops up once per visit; ActivateBuyScreen and EnterToWait
    /// clear it.
    /// </summary>
    private bool showed;

    private const float warningTime = 5.0f;

    /// <summary>
    /// Total seconds allowed on this screen; Awake sets it to 45 again.
    /// </summary>
    private float maxTime = 45.0f;

    /// <summary>
    /// Seconds used so far. It can start above zero when time is carried back from the waiting
    /// screen.
    /// </summary>
    private float timeUsed;

    private UILabel labelTime;

    private void Start()
    {
        // Refreshes the listed toolbar buttons, hides the mini profile and points the back button
        // at ShowExitPopup on SFSTrivialManager.
        ToroBarBehaviour.Instance.UpdateJust(false, new ToroBarBehaviour.ToroBarChild[]
        {
            ToroBarBehaviour.ToroBarChild.btn_competition, ToroBarBehaviour.ToroBarChild.btn_vip, ToroBarBehaviour.ToroBarChild.btn_join, ToroBarBehaviour.ToroBarChild.btn_settings_facebook,
            ToroBarBehaviour.ToroBarChild.btn_competition, ToroBarBehaviour.ToroBarChild.btn_shop, ToroBarBehaviour.ToroBarChild.btn_settings_info, 
            ToroBarBehaviour.ToroBarChild.btn_moregames, ToroBarBehaviour.ToroBarChild.btn_settings_logout
        } );
        ToroBarBehaviour.Instance.SetEnableMiniProfile(false);
        ToroBarBehaviour.Instance.SetFunctionToBackButton("ShowExitPopup", "SFSTrivialManager");
    }

    private void OnEnable()
    {
        // Refreshes the credit and ticket labels each time the screen is shown. The play button is
        // only disabled here, at zero tickets; UpdateBalace enables it again after a purchase.
        toros = Account.instance.Credits;
        torosLabel.GetComponent<UILabel>().text = toros.ToString();
        ticketsAmountLabel.GetComponent<MultiLabel>().text = Tickets.ToString();
        if (Tickets == 0)
        {
            transform.Find("playButton").gameObject.GetComponent<UIButton>().isEnabled = false;
        }
        // Each "cardstoplay" game object's progid names a child button, and that button's label
        // shows the localized price.
        List<string> highSideCards = GameInfo.instance.GameObjects.GetProgIdsByType("cardstoplay") as List<string>;
        for (int i = 0; i < highSideCards.Count; i++)
        {
            BackendGameObjectInfo card = GameInfo.instance.GameObjects[highSideCards[i]];
            if (card != null)
            {
                GameObject btnBlue = transform.FindChild(card["progid"] as string).gameObject;
                btnBlue.transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("TriviaCompraXToros", (int)card["price"]);
            }
        }
    }

    public int Tickets
    {
        get
        {
            // Tickets are read from the account each time, with 0 when the user has no ticket
            // object.
            return Account.instance.GetUserObjectAmount("trivial_tickets_TriviaFun", 0);
        }
    }

    private void Awake()
    {
        this.labelTime = GameObject.Find("LabelTime").GetComponent<UILabel>();
        this.gMenuWaiting = GameObject.Find("MenuWaitingScreen");
        this.gameplayScreen = GameObject.Find("MenuPlayingScreen");
        // Keeps the waiting screen alive across scene loads, because this class and the gameplay
        // code reach it by reference.
        DontDestroyOnLoad(gMenuWaiting);
        ticketsAmountLabel.GetComponent<MultiLabel>().text = Tickets.ToString();
        maxTime = 45.0f;
        // With no ticket object on the account, play is disabled until a purchase.
        if (!Account.instance.HasObject("trivial_tickets_TriviaFun"))
        {
            transform.Find("playButton").gameObject.GetComponent<UIButton>().isEnabled = false;
        }
    }

    private void Update()
    {
        if (gameObject.activeSelf)
        {
            updateTime();
        }
    }

    public void ResetCounter()
    {
        timeUsed = 0;
    }

    public void ActivateBuyScreen(float time)
    {
        showed = false;
        timeUsed = time;
    }

    /// <summary>
    /// Adds the frame time and shows the remaining seconds. For example, after 41 of 45 seconds the
    /// label reads "00:04".
    /// </summary>
    private void updateTime()
    {
        timeUsed += Time.deltaTime;
        labelTime.text = "00:" + (maxTime - timeUsed).ToString("00");
        // Once 5 or fewer seconds remain, the inactivity popup is shown; the showed flag keeps it
        // from opening again each frame.
        if (((maxTime - timeUsed) <= warningTime) && (!showed))
        {
            showed = true;
            MessagePopupBehaviour.instance.Show
            (
                "crying",
                Localization.Localize("INACTIVIDAD"),
                action => {
                    if (action == MessagePopupActions.Accept)
                    {  }
                },
                Localization.Localize("ACEPTAR")
            );
        }
        // When the time runs out, the screen leaves the online game just as a confirmed quit does.
        if (timeUsed >= maxTime)
        {
            Exit();
        }
    }

    public bool CanPlay()
    {

        if (Tickets > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Buys the ticket pack whose progid sits in the pressed button's SerializableDictionary. It
    /// always returns 0.
    /// </summary>
    public int UpdateBalace(GameObject go)
    {
        SerializableDictionary values = go.GetComponent<SerializableDictionary>();

        String progId = values.Dictionary.ContainsKey("progid") ? values.Dictionary["progid"] : null;

        // The waiting popup stays up until the backend callback or the player's choice in the
        // no-credits popup hides it.
        WaitingPopUpBehaviour.instance.Show(null);

        BackendGameObjectInfo item = GameInfo.instance.GameObjects[progId];
        int amount = 0;
        // If "amount" is not a parsable string, amount stays 0 and the purchase adds no tickets.
        Int32.TryParse(item["amount"] as string, out amount);

        // The purchase goes ahead only if the credits cover the price. For example, with 100
        // credits and a price of 100, 0 is left and the purchase is allowed.
        if (Account.instance.Credits - (int)item["price"] >= 0)
        {
            int comprado = (int)item["price"];
            int idTicketEjet = GameInfo.instance.GameObjects.GetId("trivial_tickets_TriviaFun");
            BackendMethods3.NotifyObjectConsecution3(idTicketEjet, ConsecutionMotiveV3.buy, Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, amount,
                (success, response) =>
                {
                    WaitingPopUpBehaviour.instance.Hide(false);
                    // Credits are reduced only inside the backend callback, but the ticket count
                    // below is raised right away.
                    Account.instance.Credits -= comprado;
                    ToroBarBehaviour.Instance.UpdateJust(false, new ToroBarBehaviour.ToroBarChild[]{ ToroBarBehaviour.ToroBarChild.btn_vip, ToroBarBehaviour.ToroBarChild.btn_join} );
                }, comprado);
            Account.instance.SetUserObjectAmount("trivial_tickets_TriviaFun", Tickets + amount);
            ticketsAmountLabel.GetComponent<MultiLabel>().text = Tickets.ToString();
            torosLabel.GetComponent<UILabel>().text = Account.instance.Credits.ToString();
        }
        else
        {
            MessagePopupBehaviour.instance.Show
            (
                "crying",
                 Localization.Localize("no_toros"),
                action => {
                    switch (action)
                    {
                        // Accept opens the coin shop, and Close or Cancel hide the waiting popup.
                        // An Accept leaves the waiting popup as it is.
                        case MessagePopupActions.Accept:
                            MenuControllerBehaviour.instance.ShowPopupByName("ShopCoinsMenu");
                            break;
                        case MessagePopupActions.Close:
                            WaitingPopUpBehaviour.instance.Hide(false);
                            break;
                        case MessagePopupActions.Cancel:
                            WaitingPopUpBehaviour.instance.Hide(false);
                            break;
                    }
                }, 
                Localization.Localize("IR A TIENDA"),
                Localization.Localize("button_cancel")
            );
        }
        if (Tickets > 0)
        {
            transform.Find("playButton").gameObject.GetComponent<UIButton>().isEnabled = true;
        }
        return 0;
    }

    /// <summary>
    /// Returns 0 after moving to the waiting screen, or -1 if the player has no tickets.
    /// </summary>
    public int EnterToWait(GameObject go)
    {

        if (CanPlay())
        {
            showed = false;
            gameplayScreen.SetActive(true);
            // The elapsed buy time goes with the player, so the waiting screen can return it if
            // the player backs out.
            gMenuWaiting.GetComponent<WaitingScreenController>().ActivateScreen(timeUsed);
            sfsController.GetComponent<SFSController>().RequestActivateCountDown();
            gMenuWaiting.SetActive(true);
            gameObject.SetActive(false);
            return 0;
        }
        Debug.Log("No enought tickets");

        return -1;
    }

    void Exit()
    {

        sfsController.GetComponent<SFSController>().ExitGamePlay();
        MenuControllerBehaviour.instance.UnregisterEscapeAction();
        MenuControllerBehaviour.instance.GoBack();
    }

    /// <summary>
    /// Confirms the quit first. Only the Cancel action exits the game, closes all popups and goes
    /// back one menu.
    /// </summary>
    public void ExitScreen()
    {
        MessagePopupBehaviour.instance.Show
        (
            "crying",
            Localization.Localize("quit_game"),
            action => {
                if (action != MessagePopupActions.Cancel)
                {
                    return;
                }
                SFSController.Instance.ExitGamePlay();
                MenuControllerBehaviour.instance.UnregisterEscapeAction();
                MenuControllerBehaviour.instance.HideAllPopups();
                MenuControllerBehaviour.instance.GoBack();
            },
            Localization.Localize("Jugar"),
            Localization.Localize("Salir")
        );
    }
}
