/*
 * Wires a confirm button to the language menu found by name: pressing it commits the pending
 * language choice, and the button hides itself when that object lacks the menu component.
 */
using UnityEngine;


public class ConfirmLanguageButtonBehaviour : MonoBehaviour
{
    private LanguageSelectionMenuBehaviour languageSelectionMenuBehaviour;

    private void Awake()
    {
        languageSelectionMenuBehaviour = GameObject.Find("LanguageSelectionMenu").GetComponent<LanguageSelectionMenuBehaviour>();
        if (languageSelectionMenuBehaviour == null)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetLanguage()
    {
        languageSelectionMenuBehaviour.ChangeLanguage();
    }
}
