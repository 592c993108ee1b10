using UnityEngine;

//Base que controla la musica cuando es activada o desactivada usando el Chequeo
public class MusicCheckBox : MonoBehaviour {

	// Use this for initialization
	void Start () {
        UICheckbox checkBox = gameObject.GetComponent<UICheckbox>();
        if (checkBox != null) {
            RegisterMusicListener(checkBox);
        }
	}

    //Escucha los eventos de chequeo y activa el audio en consecuencia
    private void RegisterMusicListener(UICheckbox cb)
    {
        // The checkbox is checked when music is off, so its checked state means muted.
        cb.isChecked = !AudioManager.instance.MusicOn;
        // The handler is not removed, so the audio manager keeps a reference after this object is
        // destroyed.
        cb.onStateChange += AudioManager.instance.UpdateMusic;
    }
}
