/*
 * Relays Fail and Suceed calls to a ResponsesManager found on MenuPlayingScreen.
 */
using UnityEngine;

public class EasterEgg : MonoBehaviour {

	private ResponsesManager responser;

    private void Awake()
    {
		this.responser = GameObject.Find("MenuPlayingScreen").GetComponent<ResponsesManager>();
		// Hidden at start, after caching the manager reference.
		this.gameObject.SetActive(false);
    }

	public void Fail() {

		responser.FailQuestion();

	}

	public void Suceed() {

		responser.SuceedQuestion();
	}
}
