/*
 * Shows one skin choice. Init fills its sprites and level labels from the game object data for a
 * progid, or destroys the item when there is no data. OnEnable locks the item unless the account
 * is VIP or owns the skin; an unlocked item is checked and its collider enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using SmartFoxClientAPI.Data;
using System;
using CyteTec.Data.Json;
using CyteTec.Data;
using CyteTec.Log;
using CyteTec.Localization;

public class SkinItemBehaviour : MonoBehaviour
{
	public string itemId { get; private set; }
	
	private UISprite backgroundSprite;
	private UISprite checkmarkSprite;
	private UILabel[] labels;
	private GameObject locked;
	
	/// <summary>
	/// Stays -1 until Init reads a level. A negative level shows the "BLOQUEADO" text instead of
	/// "Nivel".
	/// </summary>
	int skinLevel = -1;
	
	private void Awake() {
		this.backgroundSprite = transform.FindChild("Background").GetComponent<UISprite>();
		this.checkmarkSprite = transform.FindChild("Checkmark").GetComponent<UISprite>();
		this.locked = transform.FindChild("Locked").gameObject;
		labels = locked.transform.FindChild("FontBorder").GetComponentsInChildren<UILabel>(true);
	}
	
	public void Init(string skinId) {
		itemId = skinId;
		BackendGameObjectInfo goInfo = GameInfo.instance.GameObjects[itemId];
		
		if(goInfo != null) {
			name = goInfo["progid"].ToString();
			string spriteName = goInfo["sprite"].ToString();
			Dictionary<string, object> dicInfo = (Dictionary<string, object>)goInfo["info"];
			skinLevel = Int32.Parse(dicInfo["level"].ToString());
		
			backgroundSprite.spriteName = spriteName;
			checkmarkSprite.spriteName = spriteName;
			
			foreach (UILabel label in labels) {
				if (skinLevel >= 0)
					label.text = Localization.Localize("Nivel", skinLevel);
				else
					label.text = Localization.Localize("BLOQUEADO");
			}

			// Applies the lock state now. OnEnable already ran when the item was instantiated, but
			// it skipped this while itemId was still null.
			OnEnable();
		}
		else {
			Destroy(this.gameObject);
		}
	}
	
	private void OnEnable() {
		if(itemId != null) {
			bool hasObject = Account.instance.HasObject(itemId);
			bool isLocked = !(Account.instance.IsVIP || hasObject);
			
			if(!isLocked) {
				transform.GetComponent<UICheckbox>().isChecked = true;
			}
			
			locked.SetActive(isLocked);
			// A locked item's collider is turned off so it cannot be clicked.
			this.GetComponent<BoxCollider>().enabled = !(this.locked.activeSelf);
		}
		foreach (UILabel label in labels) {
			if (skinLevel >= 0)
				label.text = Localization.Localize("Nivel", skinLevel);
			else
				label.text = Localization.Localize("BLOQUEADO");
		}
	}
}
