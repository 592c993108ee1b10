/*
 * Whenever the legal panel is enabled, it loads the terms text for the active language from an
 * asset bundle and shows it in the panel's label. The name Terms plus the language code is used as
 * both the bundle name and the asset name.
 */
using System.Collections;
using CyteTec.Localization;

using UnityEngine;


public class LegalMenuBehaviour : MonoBehaviour
{
    private string currentLanguage;


    private void OnEnable()
    {
        Localization loc = Localization.instance;
        if (loc != null)
        {
            StartCoroutine(LoadTerms(loc, string.Format("Terms{0}", LanguageManager.instance.CurrentLanguage)));
        }
    }

    private IEnumerator LoadTerms(Localization loc, string terms)
    {
        TextAsset termsTXT = null;
        yield return StartCoroutine( AssetBundleManager.Instance.GetAsset(terms, terms, value => termsTXT = value as TextAsset));

        var termsLabel = transform.FindChild("PanelLegal/ClippingLegal/Label").GetComponent<UILabel>();
        termsLabel.text = termsTXT.text;

        currentLanguage = loc.currentLanguage;
    }
}
