/*
 * Opens a URL, through a JavaScript window.open in the web player when a new window is wanted, and
 * otherwise through Unity's Application.OpenURL.
 */
using System;

using UnityEngine;


namespace CyteTec.Application
{
    public class Application
    {
        public static void OpenURL(string url, bool openOtherWindow = true)
        {
            // Backslashes are doubled before quotes are escaped, so a backslash added for a quote
            // is not doubled again; it's becomes it\'s inside the single-quoted script string.
            if ((UnityEngine.Application.isWebPlayer) && (true == openOtherWindow))
                UnityEngine.Application.ExternalEval(
                    string.Format("window.open('{0}')",
                        url == null ? url : url.Replace("\\", "\\\\").Replace("'", "\\'"))
                );
            else
                UnityEngine.Application.OpenURL(url);
        }
    }
}
