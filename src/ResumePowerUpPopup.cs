/*
 * Manages a persistent popup that lists every power-up in a Rewards child slot, with a blocker
 * over any the pack did not grant. loadPowerUps binds slots to progids, either on enable or on the
 * first show. show then fills the titles, the pack title and the granted amounts, and opens the
 * popup through the menu controller. Hide closes the popup and restores every slot to blocked and
 * empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyteTec.Localization;

public class ResumePowerUpPopup : MonoBehaviour {
	
	private Transform popUp;
	
	private Transform rootTitle;
	
	private static ResumePowerUpPopup _instance;
	
	/// <summary>
	/// Maps each progid to its bound Rewards slot; the map's count is the index of the next free
	/// slot.
	/// </summary>
	private Dictionary<string,Transform> progIdToGameObject = new Dictionary<string,Transform>();
	
	public static ResumePowerUpPopup instance {
		get{ return _instance;}
	}
	
	/// <summary>
	/// Keeps only the first instance: any later copy destroys its own object and skips setup, and
	/// the kept instance survives scene loads.
	/// </summary>
	private void Awake() {
		if(_instance != null && _instance != this)
		{
			DestroyObject(gameObject);
			return;
		}

		popUp = transform.FindChild("Popup");	
		rootTitle = popUp.transform.Find("Title");
		_instance = this;
		
		// Make the gameObject not being destroyed
		DontDestroyOnLoad(gameObject);
	}
	
	void OnEnable () {
		loadPowerUps(null,null);
	}
	
	/// <summary>
	/// Binds each power-up to the next Rewards child in order, so there must be at least as many
	/// children as power-ups. Progids already bound are skipped, which makes repeat calls cheap;
	/// a power-up listed later takes the first child not yet bound.
	/// </summary>
	public void loadPowerUps (object sender, EventArgs e){
		List<string> powerupProgIdList = GameInfo.instance.GameObjects.GetProgIdsByType("powerup") as List<string>;
		
		int i = progIdToGameObject.Count;
		
		foreach ( string powerupProgId in powerupProgIdList) {
			BackendGameObjectInfo go = GameInfo.instance.GameObjects [powerupProgId];
			if(go == null)
				continue;
			
			if(progIdToGameObject.ContainsKey(go["progid"].ToString()))
				continue;

			Transform transPower =  popUp.transform.FindChild("Rewards").GetChild(i);
			
			transPower.FindChild("Title").gameObject.GetComponent<UILabel>().text = Localization.Localize(go["name"].ToString());
			
			UISprite spritePower = transPower.Find("Icon").GetComponent<UISprite>();			
			spritePower.spriteName = go["sprite"].ToString();
			UISpriteUtil.ShrinkSprite(spritePower);
			
			progIdToGameObject.Add(go["progid"].ToString(), transPower);
			i++;
		}
	}
	
	/// <summary>
	/// Titles are refilled here in numeric id order, so slot i gets the i-th non-null power-up.
	/// Rewards with zero or negative amounts are dropped, and a repeated progid keeps its last
	/// amount. A bound slot with a remaining reward has its blocker hidden and shows, for example,
	/// +1,500 for 1500, grouped for the current culture.
	/// </summary>
	public void show (string packProgId, List<RewardDealed> rewards) {
		if (progIdToGameObject.Count == 0) {
			loadPowerUps(null,null);
		}

		List<int> powerupIdList = GameInfo.instance.GameObjects.GetIdsByType("powerup") as List<int>;
		
		int i = 0;
		
		foreach ( int powerupId in powerupIdList) {				
			BackendGameObjectInfo go = GameInfo.instance.GameObjects [powerupId];
			if(go == null)
				continue;

			Transform transPower =  popUp.transform.FindChild("Rewards").GetChild(i);
			
			transPower.FindChild("Title").gameObject.GetComponent<UILabel>().text = Localization.Localize(go["name"].ToString());
			i++;
		}
		
		BackendGameObjectInfo pack = GameInfo.instance.GameObjects [packProgId];
		string packName = Localization.Localize(pack ["name"].ToString());
		MultiLabel.SetText(packName, rootTitle);

		Dictionary<string, int> rewardDict = new Dictionary<string, int> ();		
		foreach (RewardDealed d in rewards) {
			if (d.Amount <= 0)
				continue;			
			rewardDict [d.ProgId] = d.Amount;
		}

		foreach (KeyValuePair<string, Transform> kvp in progIdToGameObject) {
			string progId = kvp.Key;
			GameObject blocker = kvp.Value.FindChild ("Blocker").gameObject;
			blocker.SetActive (!rewardDict.ContainsKey(progId));
			if (!blocker.activeSelf) {
				kvp.Value.FindChild ("Amount").GetComponent<MultiLabel> ().text = "+" + rewardDict [progId].ToString("N0", Localization.instance.CurrentCultureInfo);
			}
		}
		
		MenuControllerBehaviour.instance.ShowPopup(popUp.gameObject);
		
	}
	
	/// <summary>
	/// reset walks every Rewards child, bound or not, so the next show starts with all slots
	/// blocked.
	/// </summary>
	public void Hide(){
		popUp.gameObject.SetActive(false);
		reset();
	}
	
	private void reset() {
		for (int i = 0; i < popUp.FindChild ("Rewards").GetChildCount (); ++i) {
			Transform power = popUp.FindChild ("Rewards").GetChild (i);	
			power.FindChild ("Blocker").gameObject.SetActive (true);	
			power.FindChild ("Amount").GetComponent<MultiLabel> ().text = string.Empty;
		}
	}
}
