using System.Collections.Generic;

using UnityEngine;

namespace CyteTec.Allatix
{
    /// <summary>
    /// URL of the install tracker: the backend host and port with the path of the "TrackerPath"
    /// setting, and the given parameters.
    /// </summary>
    public static class TrackReferrerURLBuilder
    {
        public static string GetFullURLInstallsStatic(Dictionary<string, object> parameters)
        {
            ConfigAsset settings = ConfigAsset.Instance;
            string prefix = string.Format("http://{0}:{1}/{2}",
                settings.GetValue<string>("BackendURL"),
                settings.GetValue<int>("BackendPort"),
                settings.GetValue<string>("TrackerPath"));
            return new URLBuilder().BuildURL(prefix, ToObjectKeys(parameters), delegate(string text) { return WWW.EscapeURL(text); });
        }

        /// <summary>
        /// URLBuilder takes object keys, so the string keys are copied over one by one; null
        /// parameters give an empty dictionary rather than null.
        /// </summary>
        private static Dictionary<object, object> ToObjectKeys(Dictionary<string, object> parameters)
        {
            Dictionary<object, object> result = new Dictionary<object, object>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                    result[pair.Key] = pair.Value;
            }
            return result;
        }
    }
}
