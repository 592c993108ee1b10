/*
 * Tags a toolbar item with the ChildType that ToroBarBehaviour groups it by.
 */
using UnityEngine;

public class ToroBarChildBehaviour : MonoBehaviour
{
    public ToroBarBehaviour.ToroBarChild ChildType;

    void Awake()
    {
    }
}
