/*
 * Shows this block only for collection index 2, and only when the user is not VIP and holds an
 * amount of collection3_TriviaFun at or below zero.
 */
using UnityEngine;

public class CollectionMenuBlockBehaviour : MonoBehaviour {

    public void OnCollectionChange(int collectionIndex)
    {
        gameObject.SetActive(collectionIndex == 2 && !Account.instance.IsVIP && Account.instance.GetUserObjectAmount("collection3_TriviaFun", -1) <= 0);
    }
}
