/*
 * Pages through a fixed set of page objects by moving the shown page to local z 0 and pushing the
 * page it replaces back to z 2. Next and Previous stop at the ends, while First and Last jump
 * straight there.
 */
using UnityEngine;

public class CollectionBehaviour : MonoBehaviour {
	public const int MAX_PAGES = 2; // 0 - 1

	public bool Active {
		get { return isActive; }
		set { isActive = value; }
	}

	public int Page { 
		get { return activePage; }
	}

	public bool isActive = false;

	public int activePage = 0;

	public GameObject[] pages;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	private void ShowPage (int id){
		pages [id].transform.localPosition = new Vector3 (0f, 0f, 0f);
	}

	private void HidePage (int id){
		pages [id].transform.localPosition = new Vector3 (0f, 0f, 2f);
	}

	public void Next (){
		// With MAX_PAGES at 2, Next only ever moves from page 0 to page 1, and the pages array
		// needs at least MAX_PAGES entries.
		if (activePage < MAX_PAGES - 1) {
			HidePage (activePage);
			activePage++;
			ShowPage (activePage);
		} 
	}

	public void Previous (){
		if (activePage > 0) {
			HidePage (activePage);
			activePage--;
			ShowPage (activePage);
		}
	}

	public void First (){
		HidePage (activePage);
		activePage = 0;
		ShowPage (activePage);
	}

	public void Last (){
		HidePage (activePage);
		activePage = MAX_PAGES - 1;
		ShowPage (activePage);
	}


}
