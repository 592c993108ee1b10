/*
 * Keeps inspector-edited string pairs; Awake creates an empty Dictionary and Start fills it, so
 * code reading it from another component's Awake sees no entries. A duplicate key makes Add throw
 * and stops the copy there.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableDictionary : MonoBehaviour
{
    [System.Serializable]
    public class KeyValuePair
    {
        public string Key;
        public string Value;
        public KeyValuePair(string key, string val)
        {
            this.Key = key;
            this.Value = val;
        }
    }
    public Dictionary<string, string> Dictionary
    {
        get;
        private set;
    }
    public List<KeyValuePair> dictionaryConfig;

    void Awake()
    {
        if (dictionaryConfig == null)
        {
            dictionaryConfig = new List<KeyValuePair>();
        }
        Dictionary = new Dictionary<string, string>();
    }

    void Start()
    {
        foreach (KeyValuePair entry in dictionaryConfig)
        {
            Dictionary.Add(entry.Key, entry.Value);
        }
    }
}
