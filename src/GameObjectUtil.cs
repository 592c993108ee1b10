/*
 * Static helpers that walk a Transform hierarchy upward or downward by recursion.
 */
using System;
using UnityEngine;

public class GameObjectUtil
{
    /// <summary>
    /// Recurses to the root first: Leaf under Mid under Root gives "Root/Mid/Leaf"; a null object
    /// gives an empty string.
    /// </summary>
    public static string GetBrachPath(GameObject gameObject)
    {
        if(gameObject == null)
        {
            return string.Empty;
        }

        Transform parent = gameObject.transform.parent;

        if (parent == null)
        {
            return gameObject.name;
        }
        else
        {
            return string.Format("{0}/{1}", GetBrachPath(parent.gameObject), gameObject.name);
        }
    }

    /// <summary>
    /// Checks the given transform itself before each parent; returns null once the root is passed
    /// without a match.
    /// </summary>
    public static T GetCompomentInFirstAncestor<T>(Transform transform)
        where T: Component
    {
        if (transform == null)
        {
            return null;
        }

        T t = transform.GetComponent<T>();

        if (t != null)
        {
            return t;
        }

        return GetCompomentInFirstAncestor<T>(transform.parent);
    }

    /// <summary>
    /// Searches depth-first; at each level Transform.Find looks at direct children before
    /// descending into each child in order, and parent itself is never matched.
    /// </summary>
    public static Transform FindChildRecursively(Transform parent, string name)
    { 
		Transform child = null;
		if (parent != null) {
			child = parent.Find (name);
			if (child == null) {
				for (int index = 0; index < parent.childCount; index++) {
					child = FindChildRecursively (parent.GetChild (index), name);
					if (child != null) {
						break;
					}
				}
			}
		}
		return child;
    }
}
