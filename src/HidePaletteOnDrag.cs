using UnityEngine;

public class HidePaletteOnDrag : MonoBehaviour {
	
	void Start () {
	
	}
	
	void Update () {
	
	}

    /// <summary>
    /// Any drag on this object closes the colour palette.
    /// </summary>
    void OnDrag()
    {
        ColourPaletteBehaviour.Instance.Hide();
    }
}
