/*
 * Creates one checkbox item for each "questionlevel" game object id, parents it here, puts the
 * items in one radio group under this transform, and asks the UITablePositioned to lay them out.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class DifficultQuickGridBehaviour : MonoBehaviour
{
	// Use this for initialization
	private void Awake() {
		List<int> diffs = (List<int>) GameInfo.instance.GameObjects.GetIdsByType("questionlevel");
		foreach(int diff in diffs) {
			GameObject obj = DifficultQuickItemBehaviour.InstantiateNew(diff);
			obj.transform.parent = this.transform;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			
			obj.GetComponent<UICheckbox>().radioButtonRoot = this.transform;
		}
		
		transform.GetComponent<UITablePositioned>().repositionNow = true;
	}
}
