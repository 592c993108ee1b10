/*
 * Controls which toolbar items are shown, as one instance per scene. Start groups every active
 * ToroBarChildBehaviour below it by ChildType and finds the bar, the mini avatar collider and the
 * back button by fixed paths. UpdateJust, EnableOnly and EnableBut all toggle items through
 * EnableUpdate, which then sends the set of items it actually changed to OnToroBarChildUpdated
 * listeners.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ToroBarBehaviour : MonoBehaviour
{
    public enum ToroBarChild
    {
        always_fixed,
        btn_shop,
        btn_competition,
        btn_join,
        btn_vip,
        btn_moregames,
        btn_goback,
        btn_settings,
        btn_settings_music,
        btn_settings_effects,
        btn_settings_info,
        btn_settings_facebook,
        btn_settings_logout
    };
    public static ToroBarBehaviour Instance { get; private set; }

    /// <summary>
    /// Static, so listeners such as ToroBarTableBehaviour subscribe without a reference to the
    /// instance and must remove themselves when destroyed.
    /// </summary>
    public new delegate void onToroBarChildUpdated(HashSet<ToroBarChildBehaviour> children);
    public static onToroBarChildUpdated OnToroBarChildUpdated = null;

    /// <summary>
    /// Read by the deployment button at its own Start to set its first state.
    /// </summary>
    public ToroBarDeployment initialState = ToroBarDeployment.undeployed;

    public float height = 50f;

    public float duration = 1f;

    private GameObject childrenBar;

    private BoxCollider leftMiniAvatar;
    private IDictionary<ToroBarChild, IList<ToroBarChildBehaviour>> childToTransform;

    private GameObject buttonGoBack;

    void Awake()
    {
        if (null == Instance)
        {
            Instance = this;
            childToTransform = new Dictionary<ToroBarChild, IList<ToroBarChildBehaviour>>();
        }
        else
        {
            // The path is taken before Destroy so the message names both objects; throwing ends
            // this Awake once the duplicate component is marked for removal.
            string path = GameObjectUtil.GetBrachPath(gameObject);
            Destroy(this);
            throw new ArgumentException(string.Format("Two instances: '{0}' vs. '{1}'", GameObjectUtil.GetBrachPath(Instance.gameObject), path));
        }
    }

    void Start()
    {
        // The default GetComponentsInChildren skips inactive objects, so items inactive at this
        // point are never registered and no later call can switch them.
        foreach (ToroBarChildBehaviour sc in transform.GetComponentsInChildren<ToroBarChildBehaviour>())
        {
            IList<ToroBarChildBehaviour> list = null;
            if (!childToTransform.TryGetValue(sc.ChildType, out list))
            {
                list = new List<ToroBarChildBehaviour>();
                childToTransform[sc.ChildType] = list;
            }
            list.Add(sc);
        }

        // These paths must exist under this object, or the lookups fail with a null reference.
        childrenBar = transform.FindChild("ToroBar").gameObject;
        leftMiniAvatar = transform.FindChild("ToroBar/ToroBarLeft/MiniProfile/AvatarImg").GetComponent<BoxCollider>();

        buttonGoBack = transform.FindChild("ToroBar/ToroBarRight/ToroBarRight070/ToroBarButton").gameObject;

        if (true == Application.isWebPlayer)
        {
            // In the web player the logout button is hidden and every other item is left as it is.
            Instance.UpdateJust(false, new ToroBarChild[] { ToroBarChild.btn_settings_logout }); 
        }
    }

    /// <summary>
    /// Changes only the listed items, setting them to enable; UpdateJust(false, btn_vip) hides the
    /// VIP button and touches nothing else.
    /// </summary>
    public void UpdateJust(bool enable, params ToroBarChild[] children)
    {
        EnableUpdate(enable, true, children);
    }

    /// <summary>
    /// Shows the listed items and hides every other registered item except always_fixed ones.
    /// </summary>
    public void EnableOnly(params ToroBarChild[] children)
    {
        EnableUpdate(true, false, children);
    }

    /// <summary>
    /// Hides the listed items and shows every other registered item except always_fixed ones.
    /// </summary>
    public void EnableBut(params ToroBarChild[] children)
    {
        EnableUpdate(false, false, children);
    }

    private void EnableUpdate(bool enable, bool just, params ToroBarChild[] children)
    {
        HashSet<ToroBarChild> childrenFilter = new HashSet<ToroBarChild>(children);
        HashSet<ToroBarChildBehaviour> chilrenSent = new HashSet<ToroBarChildBehaviour>();

        foreach (KeyValuePair<ToroBarChild, IList<ToroBarChildBehaviour>> pair in childToTransform)
        {
            // Never touch items marked here:
            if (ToroBarChild.always_fixed == pair.Key)
                continue;
            if (true == just)
            {
                if (false == childrenFilter.Contains(pair.Key))
                    continue;
            }
            foreach (ToroBarChildBehaviour sc in pair.Value)
            {
                // An item is active when its presence in the list matches enable:
                // EnableOnly(btn_shop) gives true for the shop (true == true) and false for the
                // rest (true == false), and EnableBut inverts both.
                bool state = enable == childrenFilter.Contains(pair.Key);
                GameObject childObject = sc.gameObject;
                if (childObject.activeSelf != state)
                {
                    childObject.SetActive(state);
                    chilrenSent.Add(sc);
                }
            }
        }
        // Listeners hear nothing when no item changed state.
        if ((null != OnToroBarChildUpdated) && (0 < chilrenSent.Count))
            OnToroBarChildUpdated.Invoke(chilrenSent);
    }

    public void SetEnable(bool status)
    {
        childrenBar.SetActive(status);
    }

    public void SetEnableMiniProfile(bool status)
    {
        leftMiniAvatar.enabled = status;
    }

    public void SetFunctionToBackButton(string nameFunction, string objectPath)
    {
        buttonGoBack.GetComponent<UIButtonMessage>().functionName = nameFunction;
        this.buttonGoBack.GetComponent<UIButtonMessage>().objectPath = objectPath;
    }
}
