/*
 * Creates a skin item for each skin progid that contains the configured game name. Init runs
 * before each item is parented here, the items share one radio group under this transform, and the
 * table is then laid out.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class SkinsGridBehaviour : MonoBehaviour
{
	// Use this for initialization
	private void Awake() {
		List<string> skins = (List<string>) GameInfo.instance.GameObjects.GetProgIdsByType("skin");
		
		foreach(string skin in skins) {
			if(skin.Contains(Config.instance.CONCRETE_GAME_NAME)) {
				GameObject obj = Instantiate(Resources.Load("Online/SkinItem")) as GameObject;
				obj.GetComponent<SkinItemBehaviour>().Init(skin);
				obj.transform.parent = transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
				obj.GetComponent<UICheckbox>().radioButtonRoot = this.transform;
			}
		}
		
		transform.GetComponent<UITablePositioned>().repositionNow = true;
	}
}
