/*
 * Caches a label under the advantages panel on wake and, on click, opens the label's text as a URL
 * unless it is empty.
 */
using UnityEngine;
using CyteTec.Localization;
using CyteTec;

public class AdvantagesMenuBehaviour : MonoBehaviour
{
    UILabel Web;

    void Awake()
    {
        Web = transform.FindChild("PanelAdvantages/Option07/Web").GetComponent<UILabel>();
    }

    void OnWebLinkClick()
    {
        if(!string.IsNullOrEmpty(Web.text))
            CyteTec.Application.Application.OpenURL(Web.text, true);
    }
}
