/*
 * Builds one difficulty entry from backend game-object data looked up by itemId, filling its
 * label, icon and object name. It shows a lock overlay when the player's level is below the
 * entry's required level and they are not VIP. Loading reruns on each enable, so the lock state
 * refreshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;

public class DifficultQuickItemBehaviour : MonoBehaviour
{
    public int itemId { get; private set; }

    private SFS sfsClient;

    UILabel label;
    UISprite sprite;

    /// <summary>
    /// Awake has already run inside Instantiate by the time itemId is assigned here.
    /// </summary>
    public static GameObject InstantiateNew(int difficultId)
    {
        GameObject go = Instantiate(Resources.Load("QuickRound/DifficultQuickItem")) as GameObject;
        DifficultQuickItemBehaviour behaviour = go.GetComponent<DifficultQuickItemBehaviour>();
        behaviour.itemId = difficultId;

        return go;
    }

    void Awake()
    {
        label = transform.FindChild("Label").GetComponent<UILabel>();
        sprite = transform.FindChild("Icon").GetComponent<UISprite>();

        sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
    }

    void LoadDifficult()
    {
        BackendGameObjectInfo item = GameInfo.instance.GameObjects[itemId];

        if (item != null)
        {
            Dictionary<string, object> info = (Dictionary<string, object>)item["info"];

            // Example: required level 5, account level 3, not VIP gives locked; a level-3 VIP
            // stays unlocked.
            bool isLocked = Convert.ToInt32(info["level"]) > Convert.ToInt32(Account.instance.level) && !Account.instance.IsVIP;

            if (isLocked)
            {
                // Without the collider the entry receives no clicks while locked.
                GetComponent<BoxCollider>().enabled = false;
                transform.FindChild("Locked").gameObject.SetActive(true);

                string arg = Localization.Localize("Nivel", info["level"].ToString());

                transform.FindChild("Locked/FontBorder/Label").GetComponent<UILabel>().text = arg;
            }
            else
            {
                // Hiding the overlay explicitly clears a lock shown on an earlier enable.
                transform.FindChild("Locked").gameObject.SetActive(false);
            }

            gameObject.name = item["progid"].ToString();

            label.text = item["name"].ToString();
            sprite.spriteName = item["sprite"].ToString();
        }
    }

    void Start()
    {
        // Start runs after InstantiateNew has set itemId, so this load uses the intended id.
        LoadDifficult();
    }

    void OnEnable()
    {
        LoadDifficult();
    }
}
