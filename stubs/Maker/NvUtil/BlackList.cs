// Stand-in for the maker's utility library (NvUtil.Blacklist): a word blacklist, matched as whole words whatever the case.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NvUtil.Blacklist
{
	public class BlackList
	{
		private Regex regex;

		public BlackList(IEnumerable<string> words)
		{
			List<string> escaped = new List<string>();
			foreach (string word in words)
			{
				if (!string.IsNullOrEmpty(word))
				{
					escaped.Add(Regex.Escape(word));
				}
			}
			if (escaped.Count > 0)
			{
				regex = new Regex("\\b(?:" + string.Join("|", escaped.ToArray()) + ")\\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			}
		}

		public bool IsMatch(string text)
		{
			return regex != null && text != null && regex.IsMatch(text);
		}

		/// <summary>
		/// Every listed word in text becomes replacement.
		/// </summary>
		public string ReplaceAll(string text, string replacement)
		{
			if (regex == null || text == null)
			{
				return text;
			}
			return regex.Replace(text, replacement.Replace("$", "$$"));
		}
	}
}
