/*
 * Serializable wrapper around a list of objects, which the constructor starts as an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ObjectDictionaryValue {
    [SerializeField]
    private List<object> _values;

    public List<object> Values { get { return _values; } set { _values = value; } }

    public ObjectDictionaryValue() {
        _values = new List<object>();
    }
}
