/*
 * Copies the inspector-edited key and colour pairs into Dictionary during Awake, so Dictionary is
 * null before Awake runs. A duplicate key makes Dictionary.Add throw, which stops the copy at that
 * entry.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableColorDictionary : MonoBehaviour
{
    [System.Serializable]
    public class KeyValuePair
    {
        public string Key;
        public Color Value;
        public KeyValuePair(string key, Color val)
        {
            this.Key = key;
            this.Value = val;
        }
    }
    public Dictionary<string, Color> Dictionary
    {
        get;
        private set;
    }
    public List<KeyValuePair> dictionaryConfig;

    void Awake()
    {
        // A missing list is replaced by an empty one so the copy loop simply adds nothing.
        if (dictionaryConfig == null)
        {
            dictionaryConfig = new List<KeyValuePair>();
        }
        Dictionary = new Dictionary<string, Color>();


        foreach (KeyValuePair entry in dictionaryConfig)
        {
            
            Dictionary.Add(entry.Key, entry.Value);


        }
    }

    void Start()
    {
    }
}
