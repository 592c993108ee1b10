/*
 * Turns a parameter map into a query string on a prefix. BuildURL converts object keys and values
 * to text and hands them to BuildURLStatic, which appends the pairs in dictionary order and
 * escapes each key and value when an escape function is given.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Builds prefix?key=value&amp;... with every value passed through the escape function.
/// </summary>
public class URLBuilder
{
    public string BuildURL(string prefix, Dictionary<object, object> parameters, Func<string, string> escape)
    {
        Dictionary<string, string> asText = new Dictionary<string, string>();
        if (parameters != null)
        {
            // Keys with the same ToString text collapse into one entry, and the later one in
            // enumeration wins; null values become empty text.
            foreach (KeyValuePair<object, object> pair in parameters)
                asText[pair.Key.ToString()] = (pair.Value == null) ? string.Empty : pair.Value.ToString();
        }
        return BuildURLStatic(prefix, asText, escape);
    }

    public static string BuildURLStatic(string prefix, Dictionary<string, string> parameters, Func<string, string> escape)
    {
        StringBuilder url = new StringBuilder(prefix);
        bool first = true;
        if (parameters != null)
        {
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                // For example, prefix "p" with {a:1, b:2} gives p?a=1&b=2. A null or empty map
                // leaves the prefix unchanged.
                url.Append(first ? "?" : "&");
                first = false;
                string value = (pair.Value == null) ? string.Empty : pair.Value;
                url.Append(escape != null ? escape(pair.Key) : pair.Key);
                url.Append("=");
                url.Append(escape != null ? escape(value) : value);
            }
        }
        return url.ToString();
    }
}
