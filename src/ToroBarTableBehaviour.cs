/*
 * Relays toolbar item changes to one table: it tracks the ToroBarChildBehaviour on its direct
 * children and raises OnUpdated when a change reported by ToroBarBehaviour includes any of them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ToroBarTableBehaviour : MonoBehaviour
{
    public ToroBarButtonSettingsBehaviour settings;

    public new delegate void onUpdated(ToroBarTableBehaviour torobarTable);
    public onUpdated OnUpdated;

    private HashSet<ToroBarChildBehaviour> toroBarChildren;

    void Awake()
    {
        toroBarChildren = new HashSet<ToroBarChildBehaviour>();
    }

    void Start()
    {
        // Only immediate children are checked; deeper descendants are not tracked.
        for (int i = 0, n = transform.childCount; i < n; i++)
        {
            ToroBarChildBehaviour child = transform.GetChild(i).GetComponent<ToroBarChildBehaviour>();
            if (null != child)
                toroBarChildren.Add(child);
        }
        ToroBarBehaviour.OnToroBarChildUpdated += OnToroBarChildUpdated;
    }

    void OnDisable()
    {
        this.settings.GetComponent<ToroBarButtonSettingsBehaviour>().ResetPos();
    }

    void OnDestroy()
    {
        // Removes the handler from the static event, which would otherwise keep calling this
        // destroyed object.
        ToroBarBehaviour.OnToroBarChildUpdated -= OnToroBarChildUpdated;
    }

    void OnToroBarChildUpdated(HashSet<ToroBarChildBehaviour> children)
    {
        // With no OnUpdated listener the changed set is not examined.
        if (null != OnUpdated)
        {
            bool needed = false;
            foreach (ToroBarChildBehaviour child in children)
                needed |= toroBarChildren.Contains(child);
            if (needed)
                OnUpdated.Invoke(this);
        }
    }
}
