/*
 * Sets up an already created language button with its menu and its language code. Pressing the
 * button only marks that language as the menu's pending choice, and the confirm button commits it
 * later.
 */
using UnityEngine;


public class LanguageButtonBehaviour : MonoBehaviour
{
    private string language;
    private LanguageSelectionMenuBehaviour languageSelectionMenuBehaviour;

    public static GameObject NewInstance(LanguageSelectionMenuBehaviour languageSelectionMenuBehaviour, GameObject instance, string language)
    {
        if (instance != null)
        {
            LanguageButtonBehaviour languageButtonBehaviour = instance.GetComponent<LanguageButtonBehaviour>();

            if (languageButtonBehaviour != null)
            {
                languageButtonBehaviour.languageSelectionMenuBehaviour = languageSelectionMenuBehaviour;
                languageButtonBehaviour.language = language;
            }
            else
            {
                // An object without this component is destroyed, and null is returned in its
                // place.
                Destroy(instance);
                instance = null;
            }
        }
        return instance;
    }

    public void SetLanguage ()
    {
        languageSelectionMenuBehaviour.UpdateLanguage(language);
    }
}
