/*
 * Drives one tile in the power-up shop grid. A factory clones the PowerupItem prefab and sets its
 * ids. Start then fills the icon, owned count and required level from game data. UpdatedPowerUp
 * locks or unlocks the tile by comparing that level with the account's, and a locked tile is
 * dimmed with its click sound swapped for the shop's error sound.
 */
using CyteTec.Localization;
using UnityEngine;

public class PowerupItemBehaviour : MonoBehaviour {
    private string namePowerUp;
    private GameObject locker;
    private UISprite sprite;
    private UILabel counterLabel;
    private UISprite counterBackground;
    private MultiLabel levelMultiLabel;
    private string levelPowerUp;
    private AudioClip[] powerUpSound;

    public int itemId {
        get;
        private set;
    }

    public string progId {
        get;
        private set;
    }

    public static GameObject InstantiateNew (int powerupId, string progId, AudioClip sound) {
        GameObject instance = Instantiate (Resources.Load ("ShopPowerups/PowerupItem")) as GameObject;
        PowerupItemBehaviour item = instance.GetComponent<PowerupItemBehaviour> ();

        // These are set right after instantiation and before Start, which reads itemId to look up
        // the game data.
        item.itemId = powerupId;
        item.progId = progId;

        UIButtonSound sound_button = instance.GetComponent<UIButtonSound> ();
        sound_button.audioClip = sound;

        instance.name = progId;

        return instance;
    }

    private void Awake () {
        this.sprite = this.transform.FindChild ("PowerUpIcon").GetComponent<UISprite> ();
        this.counterLabel = this.transform.FindChild ("CounterPowerUp").GetComponent<UILabel> ();
        this.locker = this.transform.FindChild ("Locker").gameObject;
        this.counterBackground = this.transform.FindChild ("CounterBackground").GetComponent<UISprite> ();
        this.levelMultiLabel = this.transform.FindChild ("Locker/Level").GetComponent<MultiLabel> ();
    }

    // Use this for initialization
    private void Start () {
        BackendGameObjectInfo go_info = GameInfo.instance.GameObjects[this.itemId];

        this.sprite.spriteName = go_info["sprite"].ToString ();

        int powerup_count = Account.instance.GetUserObjectAmount (this.itemId);

        // Counts are capped for display, so owning 150 shows as 99.
        powerup_count = (powerup_count >= 99) ? 99 : powerup_count;

        this.counterLabel.text = powerup_count.ToString ();

        //Powerup Level
        System.Collections.Generic.Dictionary<string, object> info = ((System.Collections.Generic.Dictionary<string, object>) go_info["info"]);
        this.levelPowerUp = info["level"].ToString();

        this.levelMultiLabel.text = Localization.Localize("Nivel", " " + this.levelPowerUp);

        this.powerUpSound = new AudioClip[2];
        // Index 0 keeps the prefab's normal click sound and index 1 the error sound used while
        // locked.
        this.powerUpSound[0] = this.gameObject.GetComponent<UIButtonSound>().audioClip;
        // This depends on an active object named ShopPowerupsMenu that carries
        // PowerupsShopBehaviour when Start runs.
        this.powerUpSound[1] = GameObject.Find("ShopPowerupsMenu").GetComponent<PowerupsShopBehaviour>().powerupsErrorSounds;

        this.UpdatedPowerUp();
    }

    /// <summary>
    /// Needs Start to have run first, because levelPowerUp and powerUpSound are only set there.
    /// </summary>
    public void UpdatedPowerUp() {
        int go_id = GameInfo.instance.GameObjects.GetId("powerupuse_TriviaFun");
        int count = Account.instance.GetUserObjectAmount(go_id, 0);

        // Locked when the item's level is above the account level and the account is not VIP: an
        // item at level 5 locks for a level-3 account, while a VIP account never sees a lock.
        bool isLock = (int.Parse(levelPowerUp) > Account.instance.level && !Account.instance.IsVIP);

        locker.SetActive(isLock);
        UIButtonSound sound = this.gameObject.GetComponent<UIButtonSound>();
        sound.audioClip = powerUpSound[locker.activeSelf ? 1 : 0];

        // Locked tiles get a 0.5 grey tint on the icon and the counter background; unlocked tiles
        // get full white.
        float value = isLock ? 0.5f : 1f;
        sprite.GetComponent<UISprite>().color = new Color(value,value,value,1);
        counterBackground.GetComponent<UISprite>().color = new Color(value,value,value,1);

        UISpriteUtil.ShrinkSprite(this.sprite);
    }
}
