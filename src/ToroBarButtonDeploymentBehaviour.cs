/*
 * Switches between a deployed and an undeployed state, showing whenDeployed or whenUnDeployed to
 * match, and every change goes through SetDeployment, which raises OnToroBarDeployment. Awake
 * rejects any missing inspector reference, and Start takes the first state from the toolbar
 * without raising the event.
 */
using System;

using UnityEngine;

/**
 * Behaviour ot the button of the yellow bar wich opens or closes it
 */ 
public class ToroBarButtonDeploymentBehaviour : MonoBehaviour
{
    public new delegate void onToroBarDeployment(ToroBarDeployment state);

    public onToroBarDeployment OnToroBarDeployment;

    private ToroBarDeployment state;

    public ToroBarBehaviour torobar;
    public GameObject whenDeployed;
    public GameObject whenUnDeployed;

    public ToroBarDeployment State
    {
        get
        {
            return this.state;
        }
        set
        {
            SetDeployment(value);
        }
    }

    public ToroBarButtonSettingsBehaviour settingsRoot;

    void Awake()
    {
        if (null == torobar)
            throw new ArgumentNullException("torobar");
        if (null == whenDeployed)
            throw new ArgumentNullException("whenDeployed");
        if (null == whenUnDeployed)
            throw new ArgumentNullException("whenUnDeployed");
        if (null == settingsRoot)
            throw new ArgumentNullException("settingsRoot");
    }

    void Start()
    {
        // Assigned to the field, not the property, so no listener hears the initial state;
        // OnUpdate still syncs the two objects.
        this.state = torobar.initialState;
        OnUpdate();
    }

    public void Toggle()
    {
        // Each toggle also forces the settings panel to undeployed, even when it already is.
        SetDeployment((ToroBarDeployment.deployed == State) ? ToroBarDeployment.undeployed : ToroBarDeployment.deployed);
        ((ToroBarButtonSettingsBehaviour)settingsRoot.GetComponent(typeof(ToroBarButtonSettingsBehaviour))).SetDeployment(ToroBarSettingsDeployment.undeployed,true);
    }

    public void SetDeployment(ToroBarDeployment value, bool force=false)
    {
        lock (this)
        {
            
            
            // force re-raises the event and refreshes the objects even when the value is
            // unchanged.
            if ((force) || (value != state))
            {
                state = value;
                if (null != OnToroBarDeployment)
                    OnToroBarDeployment.Invoke(state);
                OnUpdate();
            }
        }
    }

    private void OnUpdate()
    {
        whenDeployed.SetActive(ToroBarDeployment.deployed == State);
        whenUnDeployed.SetActive(ToroBarDeployment.undeployed == State);
    }
}
