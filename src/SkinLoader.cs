/*
 * Applies a named skin to the gameplay screen. It sets and, if music is on, plays the skin music,
 * then copies the skin's texture entries into a lookup. It instantiates the skin's background
 * prefab over the existing background and puts textures on the four player panels. MusicQuickMode
 * does the music step and then loads "Skin1" through the same path.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinLoader : MonoBehaviour {

	Dictionary<string, Texture> myDictionarySkin;
	public AudioClip musicSkin1;
	string nameSkin=string.Empty;
	
	public void MusicQuickMode() {
		AudioManager.instance.audio.clip = musicSkin1;
		if (AudioManager.instance.MusicOn){
			AudioManager.instance.audio.Play ();
		}
		LoadSkin("Skin1");
	}
	
	public void LoadSkin(string name) {
		
		// Every "_TriviaFun" is removed, so "Skin1_TriviaFun" and "Skin1" both resolve to the
		// scene object "Skin1" and the resource "GamePlay/Skin1".
		nameSkin=name.Replace("_TriviaFun",string.Empty);
		AudioManager.instance.audio.clip = musicSkin1;
		
		if (AudioManager.instance.MusicOn){
			AudioManager.instance.audio.Play ();
		}
		
		// An active object named exactly nameSkin, carrying the texture dictionary component, must
		// exist in the scene, or this line throws before any visual is changed.
		SerializableTextureDictionary mySkin = GameObject.Find (nameSkin).GetComponent<SerializableTextureDictionary>();
		// Rebuilt on every call so entries from an earlier skin cannot remain; a key repeated in
		// dictionaryConfig makes Add throw.
		myDictionarySkin = new Dictionary<string, Texture> ();
		
		foreach ( SerializableTextureDictionary.KeyValuePair i in mySkin.dictionaryConfig) {
			myDictionarySkin.Add (i.Key, i.Value);
		}
		
		Texture myTexture = null;
		GameObject currentTexture = GameObject.Find ("MenuPlayingScreen").transform.FindChild("backgroundTexture").gameObject;
		
		// The prefab path comes from the stripped name; if nothing is found under Resources, the
		// instantiate call fails here.
		GameObject loadedSkin = Instantiate(Resources.Load("GamePlay/"+nameSkin)) as GameObject;
		
		// Parented to the same object as backgroundTexture, so copying its world position and
		// local scale places the skin exactly over it.
		loadedSkin.transform.parent=GameObject.Find ("MenuPlayingScreen").transform;
		loadedSkin.transform.position=GameObject.Find ("MenuPlayingScreen").transform.FindChild("backgroundTexture").transform.position;
		loadedSkin.transform.localScale=GameObject.Find ("MenuPlayingScreen").transform.FindChild("backgroundTexture").transform.localScale;
		
		// MyPlayer:
		myTexture = null;
		// On a missing key TryGetValue leaves myTexture null, so the panel is cleared rather than
		// keeping the previous skin's texture.
		myDictionarySkin.TryGetValue("myPanelPlayerOver", out myTexture);
		
		currentTexture = GameObject.Find ("panelPlayer1").transform.FindChild("backGroundClassicTexture").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		// Resizes the widget to the new texture's native pixel size.
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
		
		myTexture = null;
		myDictionarySkin.TryGetValue("myPanelPlayer", out myTexture);
		
		currentTexture = GameObject.Find ("panelPlayer1").transform.FindChild("borderColorPanel").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		
		// ForeignPlayers:
		myTexture = null;
		// Panels 2 and 4 share the "other" textures, while panel 3 further down gets its own "Top"
		// texture.
		myDictionarySkin.TryGetValue("otherPanelPlayerOver", out myTexture);
		
		currentTexture = GameObject.Find ("panelPlayer2").transform.FindChild("backGroundClassicTexture").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
		
		currentTexture = GameObject.Find ("panelPlayer4").transform.FindChild("backGroundClassicTexture").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
		
		myTexture = null;
		myDictionarySkin.TryGetValue("otherPanelPlayer", out myTexture);
		
		currentTexture = GameObject.Find ("panelPlayer2").transform.FindChild("borderColorPanel").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
		
		currentTexture = GameObject.Find ("panelPlayer4").transform.FindChild("borderColorPanel").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
		
		currentTexture = GameObject.Find ("panelPlayer4").transform.FindChild("borderColorPanel").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
		
		// ForeignPlayersTOP:
		myTexture = null;
		// Only the highlighted background is replaced for the top panel; its border keeps whatever
		// texture it already had.
		myDictionarySkin.TryGetValue("TopPanelPlayerOver", out myTexture);
		
		currentTexture = GameObject.Find ("panelPlayer3").transform.FindChild("backGroundClassicTexture").gameObject;
		currentTexture.GetComponent<UITexture>().mainTexture = myTexture;
		currentTexture.gameObject.GetComponent<UITexture>().MakePixelPerfect();
	}
}
