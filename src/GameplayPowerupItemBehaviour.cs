/*
 * Drives one power-up button during gameplay. InstantiateNew clones the prefab and sets its id,
 * sprite, level and target, and Start later draws the sprite and the owned amount. Awake caches
 * the child widgets while Instantiate runs, which is why the Level and LevelLocked setters called
 * from InstantiateNew can already write to them.
 */
using UnityEngine;

public class GameplayPowerupItemBehaviour : MonoBehaviour {
    public int itemId { get; private set; }
    public string progId { get; private set; }
    public string spriteName { get; private set; }

    private int level = 0;
    public int Level { get{ return level; } set{ level = value; labelLocker.text = CyteTec.Localization.Localization.Localize("powerup_blocker_level", Level); } }

    private bool levelLocked = false;

    private UISprite sprite;
    private UILabel amountLabel;
    private UIButton button;
    private UILabel labelLocker;
    private GameObject goLocker;

    /// <summary>
    /// The owned count is capped by Config: with a maximum of 9 and 15 owned, the getter returns 9.
    /// </summary>
    public int amount {
        get {
            int max = Config.instance.MAX_POWERUP_AMOUNT;
            int amount = Account.instance.GetUserObjectAmount(itemId, 0);
            return amount > max ? max : amount;
        }
    }

    /// <summary>
    /// Write-only; it toggles the button's interactivity, not this component.
    /// </summary>
    public bool enabled { set { button.isEnabled = value; } }

    public void refreshAmountLabel() {
        amountLabel.text = amount.ToString();
    }

    public bool LevelLocked
    {
        set
        {
            levelLocked = value;
            goLocker.SetActive(LevelLocked);
        }

        get
        {
            return levelLocked;
        }
    }
    private void Awake() {
        var root = transform.Find("ButtonGameplayPowerup");
        sprite = root.Find("Background").GetComponent<UISprite>();
        amountLabel = root.Find("Amount/Label").GetComponent<UILabel>();
        button = root.GetComponent<UIButton>();
        goLocker = transform.Find("Locker").gameObject;
        labelLocker = goLocker.transform.Find("Label").GetComponent<UILabel>();
    }

    private void Start() {
        sprite.spriteName = spriteName;
        amountLabel.text = amount.ToString();
    }

    /// <summary>
    /// Created items start unlocked, the button's messages go to target, and the object takes
    /// progId as its name.
    /// </summary>
    public static GameObject InstantiateNew(int powerupId, string progId, string spriteName,int level, GameObject target) {
        var go = Instantiate(Resources.Load("GameplayPowerupItem")) as GameObject;
        var item = go.GetComponent<GameplayPowerupItemBehaviour>();
        item.itemId = powerupId;
        item.progId = progId;
        item.spriteName = spriteName;
        item.Level = level;
        item.LevelLocked = false;
        go.transform.Find("ButtonGameplayPowerup").GetComponent<UIButtonMessage>().target = target;
        go.name = progId;
        return go;
    }
}
