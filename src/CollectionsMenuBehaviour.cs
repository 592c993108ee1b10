/*
 * Three private handlers pass the numbers 1, 2 and 3 to ShowCol.
 */
using UnityEngine;

public class CollectionsMenuBehaviour : MonoBehaviour {

	public GameObject collection;

	void ShowCol(int nb) {
	}

	void ShowCol1(){

		ShowCol(1);


	}

	void ShowCol2(){
		ShowCol(2);


	}

	void ShowCol3(){
		ShowCol(3);

		
	}
}
