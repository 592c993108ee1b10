/*
 * Remembers a fixed set of PlayerPrefs keys; Clear deletes them all and saves. Null input gives an
 * empty set.
 */
using UnityEngine;
using System.Collections.Generic;
public class Session {
    HashSet<string> keys;
    public Session(params string[] keys) {
		if (keys == null) keys = new string[0]; 
		this.keys = new HashSet<string>(keys);
	}
	public void Clear() {
		foreach (string key in keys) {
			PlayerPrefs.DeleteKey(key);
        }
        PlayerPrefs.Save();
    }
}
