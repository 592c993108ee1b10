/*
 * Shows one button per language offered by the language manager, lets the player pick one, and
 * commits the choice on confirmation. Awake builds the buttons in the same order as the languages
 * list, so languageObjects[i] matches languages[i]. Start fills in the buttons' localized names.
 * UpdateLanguage moves the highlight when a button is pressed. ChangeLanguage applies the pending
 * choice and saves it for a signed-in user, then shows a blocking overlay and closes the menu
 * after delay seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CyteTec.Localization;

using UnityEngine;


public class LanguageSelectionMenuBehaviour : MonoBehaviour
{
    private List<string> languages;
    private UIGrid languagesTable;
    private GameObject[] languageObjects;

    /// <summary>
    /// Seconds the menu stays open, with the block overlay up, after ChangeLanguage before it
    /// deactivates itself.
    /// </summary>
    public float delay;

    /// <summary>
    /// Pending selection, which starts as the active language; ChangeLanguage applies it to the
    /// language manager.
    /// </summary>
    private string currentLanguage;

    public string CurrentLanguage { get { return currentLanguage; } }

    private GameObject block;

    private void Awake()
    {
        languagesTable = transform.FindChild("FrontPanel/LanguagePanel/Grid").GetComponent<UIGrid>();

        languages = LanguageManager.instance.Languages;
        languageObjects = new GameObject[languages.Count];

        // The overlay is found by name once here, because OnEnable and ChangeLanguage both toggle
        // it.
        block = GameObject.Find("Block").gameObject;

        currentLanguage = LanguageManager.instance.CurrentLanguage;

        for (int i = 0; i < languages.Count; i++)
        {
            // Each button is a fresh copy of the prefab, parented to the grid with its local
            // position, rotation and scale reset so that it follows the grid's layout.
            languageObjects[i] = Instantiate(Resources.Load("LanguageSelection/LanguageButton")) as GameObject;
            languageObjects[i].transform.parent = languagesTable.transform;
            languageObjects[i].transform.localPosition = Vector3.zero;
            languageObjects[i].transform.localRotation = Quaternion.identity;
            languageObjects[i].transform.localScale = Vector3.one;

            // The current language shows the alternate label and the icon, and every other
            // language shows the plain label; UpdateLanguage repeats this for later changes.
            if (currentLanguage.Equals(languages[i]))
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(true);
            }
            else
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(false);
            }

            // Gives the button this menu and its language code, so that pressing it calls
            // UpdateLanguage with that code.
            GameObject languageButton = LanguageButtonBehaviour.NewInstance(this, languageObjects[i], languages[i]);
        }
    }

    private void Start()
    {
        for (int i = 0; i < languageObjects.Length; i++)
        {
            // The lookup key is built from the lowercase code, so a code ES reads
            // language_name_es. Both labels get the same text, so switching between them needs no
            // new lookup.
            languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().text = Localization.Localize("language_name_" + languages[i].ToLower());
            languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().text = Localization.Localize("language_name_" + languages[i].ToLower());
        }
    }

    public void UpdateLanguage(string language = null)
    {
        // A null argument falls back to the localization's current language, which resets the
        // highlight to the active one.
        currentLanguage = language == null ? Localization.instance.currentLanguage : language;

        for (int i = 0; i < languages.Count; i++)
        {
            if (currentLanguage.Equals(languages[i]))
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(true);
            }
            else
            {
                languageObjects[i].transform.FindChild("Label").GetComponent<UILabel>().gameObject.SetActive(true);
                languageObjects[i].transform.FindChild("LabelCurrent").GetComponent<UILabel>().gameObject.SetActive(false);
                languageObjects[i].transform.FindChild("Icon").GetComponent<UISprite>().gameObject.SetActive(false);
            }
        }
    }

    public void ChangeLanguage()
    {
        block.gameObject.SetActive(true);

        // When the pending choice equals the active language, nothing is applied or sent, but the
        // menu still closes after the delay.
        if (currentLanguage != LanguageManager.instance.CurrentLanguage)
        {
            LanguageManager.instance.SetLanguage(currentLanguage);

            // Only a user with a non-empty user id has the choice stored on the account and sent
            // to the backend as a single string column update.
            if (!string.IsNullOrEmpty(Account.instance.userid))
            {
                Account.instance.SetUserValue("language", currentLanguage);

                Dictionary<string, string> value = new Dictionary<string, string>()
                    {
                        { "column", "Idioma" },
                        { "value", currentLanguage },
                        { "type", "STRING" }
                    };
                List<object> values = new List<object>() { value };
                BackendMethods.SetUserInfo(Account.instance.userid, values);
            }
        }

        StartCoroutine(WaitDelay());
    }

    private void OnEnable()
    {
        // The overlay raised by ChangeLanguage stays on after the menu deactivates, so it is
        // cleared each time the menu is enabled again.
        block.gameObject.SetActive(false);
    }

    private IEnumerator WaitDelay()
    {
        yield return new WaitForSeconds(delay);

        gameObject.SetActive(false);
    }
}
