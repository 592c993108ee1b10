using System.Collections.Generic;
using NvUtil.Blacklist;
using UnityEngine;

/// <summary>
/// Holds the word blacklist for chat lines and team names. The words are the text asset named
/// resource (one word a line), read through TextAssetBundle so a newer downloaded list wins.
/// </summary>
public class BlackListBehaviour : MonoBehaviour {

	public string resource = "BlackList";

	private BlackList blackList;

	public BlackList BlackList {
		get {
			if(null == blackList) {
				List<string> words = new List<string>();
				string text = TextAssetBundle.Instance.GetCachedText(resource);
				if(null != text) {
					foreach(string line in text.Split('\n')) {
						if(0 < line.Trim().Length) {
							words.Add(line.Trim());
						}
					}
				}
				blackList = new BlackList(words);
			}
			return blackList;
		}
	}
}
