using System;

using UnityEngine;

/**
 * Behaviour of the toolbar's settings button, which opens or closes the settings table
 */
public class ToroBarButtonSettingsBehaviour : MonoBehaviour
{
    public Action<ToroBarSettingsDeployment, ToroBarButtonSettingsBehaviour> OnToroBarSettingsDeployment;

    public ToroBarTableBehaviour table;

    public float duration = 0.5f;

    private ToroBarSettingsDeployment state = ToroBarSettingsDeployment.undeployed;

    /// <summary>
    /// Where the settings table rests when closed, taken in Awake.
    /// </summary>
    public Vector3 initialPosition { get; private set; }

    void Awake()
    {
        if (null == table)
            throw new ArgumentNullException("table");
        initialPosition = table.transform.localPosition;
    }

    public void SetDeployment(ToroBarSettingsDeployment value, bool force = false)
    {
        lock (this)
        {
            // force re-raises the event even when the state is unchanged.
            if ((force) || (value != state))
            {
                state = value;
                if (null != OnToroBarSettingsDeployment)
                    OnToroBarSettingsDeployment.Invoke(state, this);
            }
        }
    }

    /// <summary>
    /// Puts the table back at rest, closed, without raising the event.
    /// </summary>
    public void ResetPos()
    {
        state = ToroBarSettingsDeployment.undeployed;
        table.transform.localPosition = initialPosition;
    }
}
