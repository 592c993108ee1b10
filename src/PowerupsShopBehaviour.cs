/*
 * Runs the power-up shop menu. Awake creates one PowerupItemBehaviour tile per game object of type
 * powerup inside a radio-button grid and fills the purchasable pack slots. Selecting a tile
 * refreshes the name, amount and description panel for it. Buying a pack checks credits locally,
 * asks the backend for the rewards, deducts the price on success and shows the items received.
 * Each OnEnable reselects the first tile and refreshes counts, locks and pack prices.
 */
using System;
using System.Collections.Generic;
using CyteTec.Localization;
using UnityEngine;

public class PowerupsShopBehaviour : MonoBehaviour {
    public AudioClipsDictionary powerupsSounds;
    public AudioClip            powerupsErrorSounds;
    public float                volume;
    public float                pitch;

    private UILabel nameLabel;
    private UILabel amountLabel;
    private UILabel descriptionLabel;
    private UIGrid powerupsGrid;
    private GameObject userTitle;
    private GameObject vipTitle;
    /// <summary>
    /// False until Start runs, so the first OnEnable, which Unity calls before Start, skips
    /// refreshing the tiles; their own Start does that refresh.
    /// </summary>
    private bool updatedPU;

    private void Awake () {

        this.nameLabel = this.transform.FindChild ("FrontPanel/MyPowerups/Name").GetComponent<UILabel> ();
        this.amountLabel = this.transform.FindChild ("FrontPanel/MyPowerups/Amount").GetComponent<UILabel> ();
        this.descriptionLabel = this.transform.FindChild ("FrontPanel/MyPowerups/Description").GetComponent<UILabel> ();

        this.powerupsGrid = this.transform.FindChild ("FrontPanel/PowerUpsPanel/Grid").GetComponent<UIGrid> ();

        this.userTitle = this.transform.FindChild ("FrontPanel/UserTitle").gameObject;
        this.vipTitle = this.transform.FindChild ("FrontPanel/VipTitle").gameObject;

        loadPacks ();

        List<int> ids = GameInfo.instance.GameObjects.GetIdsByType ("powerup") as List<int>;

        foreach (int powerup_id in ids) {
            BackendGameObjectInfo go_info = GameInfo.instance.GameObjects[powerup_id];

            // Ids without game object info are skipped, so the grid can hold fewer tiles than
            // there are ids.
            if (go_info == null) {
                continue;
            }

            string progId = go_info["progid"].ToString ();
            GameObject powerup = PowerupItemBehaviour.InstantiateNew (powerup_id, progId, this.powerupsSounds.get(progId));

            powerup.transform.parent = this.powerupsGrid.transform;
            powerup.transform.localPosition = Vector3.zero;
            powerup.transform.localScale = Vector3.one;

            // Sharing the grid as radioButtonRoot groups the tiles as radio buttons, and each
            // state change refreshes the detail panel.
            powerup.GetComponent<UICheckbox> ().radioButtonRoot = this.powerupsGrid.transform;
            powerup.GetComponent<UICheckbox> ().onStateChange += this.OnStateChange;
        }
    }

    private void InitializePowerUps () {
        bool isFirst = true;
        // Checks the first tile found and unchecks the rest, then shows that tile's data; an empty
        // grid leaves the panel unchanged.
        foreach (UICheckbox powerup in this.transform.FindChild ("FrontPanel/PowerUpsPanel/Grid").GetComponentsInChildren<UICheckbox> ()) {
            powerup.isChecked = isFirst;
            if (isFirst) {
                this.UpdatePowerUpData (powerup.gameObject);
                isFirst = false;
            }
        }
    }

    private void UpdatedPowerUp (bool updated) {

        if (updated) {
            foreach (UICheckbox powerup in this.transform.FindChild ("FrontPanel/PowerUpsPanel/Grid").GetComponentsInChildren<UICheckbox> ()) {
                powerup.transform.GetComponent<PowerupItemBehaviour>().UpdatedPowerUp();
            }
            UpdateAmountPowerUp ();
            this.powerupsGrid.GetComponent<UIDraggablePanel> ().ResetPosition ();
        }
    }

    private void OnEnable () {
        // Runs before the first tile is rechecked, so it first shows whichever tile was checked
        // when the menu last closed.
        this.OnStateChange (false);
        InitializePowerUps ();
        this.UpdatedPowerUp (this.updatedPU);
        // Packs are reloaded on every enable so the VIP titles and discounted prices follow the
        // account's current status.
        this.loadPacks ();
    }

    private void Start () {
        this.powerupsGrid.repositionNow = true;
        this.powerupsGrid.GetComponent<UIDraggablePanel> ().ResetPosition ();
        updatedPU = true;
    }

    private void Quit () {
        this.gameObject.SetActive(false);
    }

    private void loadPacks () {
        List<string> packs = GameInfo.instance.GameObjects.GetProgIdsByType ("pack") as List<string>;

        vipTitle.SetActive(Account.instance.IsVIP);
        userTitle.SetActive(!Account.instance.IsVIP);

        for (int i = 0; i < packs.Count; i++) {
            BackendGameObjectInfo gameInfo = GameInfo.instance.GameObjects[packs[i]];

            // Pack i fills the i-th child of FrontPanel/PowerupsGrid, so that node needs at least
            // as many children as there are packs.
            Transform packObj = this.transform.FindChild ("FrontPanel/PowerupsGrid").GetChild (i).transform;

            ValuesDictionary vals = packObj.GetComponent<ValuesDictionary> ();
            vals.init();
            vals.Add ("pack", gameInfo["id"].ToString());

            string amount = ((Dictionary<string, object>) gameInfo["info"])["amount"].ToString ();
            vals.Add ("amount", amount );

            // The VIP price is the base price reduced by the vip_user config percentage and
            // rounded up: a base of 99 with 15 gives 99 / 100 * 85 = 84.15, shown as 85.
            string price = (Account.instance.IsVIP)? Mathf.CeilToInt (Convert.ToInt32 (gameInfo["price"].ToString()) / 100f * (100 - Convert.ToInt32 (GameInfo.instance.GetValue("vip_user", "config"))) ).ToString () : gameInfo["price"].ToString ();
            vals.Add ("price", price );

            string progid = gameInfo["progid"].ToString ();
            vals.Add ("progid", progid);

            UILabel priceLabel = packObj.FindChild ("Price/Label").GetComponent<UILabel> ();
            UILabel amountLabel = packObj.FindChild ("Counter/Label").GetComponent<UILabel> ();

            amountLabel.text = Localization.Localize("X", amount.ToString());
            priceLabel.text = price + "≠";
        }
    }

    private void BuyPowerups (GameObject go) {

        Logging.Log ("Powerups", Logging.Level.Log, Logging.Severity.Info);
        // Amount, price and progid come from the ValuesDictionary that loadPacks filled on the
        // clicked pack slot.
        int numPowerups = int.Parse (go.GetComponent<ValuesDictionary> ().Get ("amount"));
        int price = Convert.ToInt32 (go.GetComponent<ValuesDictionary> ().Get ("price"));
        string progid = go.GetComponent<ValuesDictionary> ().Get ("progid");
        
        // The credit check is local only; the backend call below decides whether the purchase goes
        // through.
        if (Account.instance.Credits >= price) {
            
            GetPackItems(numPowerups, progid, price);
            
        } else {
            MessagePopupPredefined.ShowWhenNoToros();
        }
    }

    private void GetPackItems (int numPowerups, string pack, int price) {
        // The waiting popup is hidden in the callback on both the success path and the failure
        // path.
        WaitingPopUpBehaviour.instance.Show (null);

        var amountData = new Dictionary<string, string> {
            { "amount", numPowerups.ToString () },
            { "packId", pack }
        };

        BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME, RewardSituation.powerupsbought,
                                  Account.instance.useridInt,
                                  ConsecutionMotiveV3.buy, price,
                                  Config.instance.BACKEND_ENGINE, Config.instance.COMMUNITY,
                                  Config.instance.COMMUNITY, amountData, (ok, message) => {
            if (ok) {
                // Credits drop only on success, by the price checked before, which for a VIP
                // account is the discounted one.
                Account.instance.Credits = Account.instance.Credits - price;

                List<object> rewards = ((List<object>)message.Response["rewards"]);

                List<RewardDealed> rewardsResponse = Account.instance.DealWithRewards (rewards, () => {
                    MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
                });

                ResumePowerUpPopup.instance.show (pack, rewardsResponse);

                this.UpdateAmountPowerUp ();
                // Refreshes every tile's counter and then the detail panel for the checked tile,
                // so both show the new amounts.
                this.OnStateChange (false);
            } else {
                MessagePopupPredefined.ShowNeedConnection (null);
            }
            WaitingPopUpBehaviour.instance.Hide ();
        });
    }

    private void OnStateChange (bool active) {
        foreach (UICheckbox powerup in this.transform.FindChild ("FrontPanel/PowerUpsPanel/Grid").GetComponentsInChildren<UICheckbox> ()) {
            if (powerup.isChecked) {
                UpdatePowerUpData (powerup.gameObject);
            }
        }
    }

    private void UpdatePowerUpData (GameObject powerUp) {
        string progId = powerUp.GetComponent<PowerupItemBehaviour> ().progId;
        int amount = Account.instance.GetUserObjectAmount (progId, 0);

        string description = string.Empty;
        string name = string.Empty;

        BackendGameObjectInfo powerUpInfo = GameInfo.instance.GameObjects[progId];
        if (powerUpInfo != null) {
            name = powerUpInfo["name"].ToString ();
            description = powerUpInfo["description"].ToString ();
        }

        this.nameLabel.text = Localization.Localize (name);
        // Amounts of 99 or more show as 99, both in the panel and on the tile.
        this.amountLabel.text = (amount >= 99) ? "99" : amount.ToString ();
        powerUp.transform.FindChild ("CounterPowerUp").GetComponent<UILabel> ().text = (amount >= 99) ? "99" : amount.ToString ();

        this.descriptionLabel.text = Localization.Localize (description);
    }

    private void UpdateAmountPowerUp () {
        foreach (UICheckbox powerup in this.transform.FindChild ("FrontPanel/PowerUpsPanel/Grid").GetComponentsInChildren<UICheckbox> ()) {
            string progId = powerup.GetComponent<PowerupItemBehaviour> ().progId;
            int amount = Account.instance.GetUserObjectAmount (progId, 0);

            // Applies the same 99 cap to every tile without touching the detail panel.
            amount = (amount >= 99) ? 99 : amount;

            powerup.transform.FindChild ("CounterPowerUp").GetComponent<UILabel> ().text = amount.ToString ();
        }
    }
}
