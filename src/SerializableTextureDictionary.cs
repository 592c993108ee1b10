/*
 * Copies the inspector-edited key and texture pairs into Dictionary during Awake, so it is null
 * before then. A duplicate key makes Dictionary.Add throw, which stops the copy at that entry.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableTextureDictionary : MonoBehaviour
{
    [System.Serializable]
    public class KeyValuePair
    {
        public string Key;
        public Texture Value;
        public KeyValuePair(string key, Texture val)
        {
            this.Key = key;
            this.Value = val;
        }
    }
    public Dictionary<string, Texture> Dictionary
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
        Dictionary = new Dictionary<string, Texture>();


        foreach (KeyValuePair entry in dictionaryConfig)
        {
            
            Dictionary.Add(entry.Key, entry.Value);


        }
    }
}
