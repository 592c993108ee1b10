/*
 * Forwards a GoBack message to the menu controller singleton's GoBack.
 */
using UnityEngine;

public class Back : MonoBehaviour {

    void GoBack() {
        MenuControllerBehaviour.instance.GoBack();
    }
}
