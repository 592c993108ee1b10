/*
 * Shows the question categories one at a time in quick succession, like a spinning slot, and then
 * settles on a chosen one. Awake builds one hidden object per category and puts them in place of
 * the "Background" placeholder under "dado". SetAnimation(true) starts the cycling in Update, and
 * Stop(cat) ends it, leaving only slot cat visible.
 */
using UnityEngine;

public class SlotAnimation : MonoBehaviour { 
	
	GameObject[] categoriesSlot;
	bool state;
	int pos;
	float timeTrans;
	int numberCategories;
	GameObject categorie;
	
	public float timeChange = 0.06f;
	
	void Start () {
		
	}
	
	void Awake(){
		
		categorie=GameObject.Find("dado").transform.FindChild("Background").gameObject;
		System.Collections.Generic.List<string> idList=GameInfo.instance.GameObjects.GetProgIdsByType("questioncategory") as System.Collections.Generic.List<string>;
		numberCategories = idList.Count;
		categoriesSlot = new GameObject[numberCategories];
		
		for(int i=0;i<numberCategories;i++) {
			BackendGameObjectInfo currentCategory=GameInfo.instance.GameObjects[idList[i]];
			
			string currentSprite=currentCategory["sprite"] as string;
			
			categoriesSlot[i] = Instantiate(Resources.Load("SpriteOrTexture")) as GameObject;
			categoriesSlot[i].GetComponent<SpriteOrTexture>().Inicializate(currentSprite);
			
			categoriesSlot[i].transform.parent=GameObject.Find("dado").transform;
			categoriesSlot[i].transform.localPosition=categorie.transform.localPosition;
			categoriesSlot[i].transform.localScale=categorie.transform.localScale;
			categoriesSlot[i].name="SlotSelection"+i;
			
			categoriesSlot[i].SetActive(false);
			
		}
		
		// Must come after the loop, which reads the placeholder's local position and scale for
		// each slot.
		DestroyImmediate(categorie);
	}
	
	void Update () {
		// Time builds up until it reaches timeChange: at 60 fps with 0.06 s, timeTrans reaches
		// about 0.067 after four frames, so the slot moves on the fifth frame; any excess time is
		// dropped when it resets to 0.
		if (state && timeTrans >= timeChange){
			categoriesSlot[pos].SetActive(false);
			pos++;
			// Wraps around, so with three categories pos runs 0, 1, 2, 0.
			if (pos == numberCategories)
				pos = 0;
			categoriesSlot[pos].SetActive (true);
			timeTrans=0;
		}else if(state) {
			timeTrans +=Time.deltaTime;
		}
	}
	
	public void SetAnimation(bool newStatus){
		state = newStatus;
	}
	
	/// <summary>
	/// A cat outside 0 to numberCategories−1 leaves every slot hidden.
	/// </summary>
	public void Stop(int cat){
		state = false;
		for (int i = 0; i < numberCategories; i++){
			if (i == cat) {
				categoriesSlot[i].SetActive(true);
			}else
				categoriesSlot[i].SetActive (false);
		}
	}
}
