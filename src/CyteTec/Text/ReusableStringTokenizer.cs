using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace CyteTec.Text {
	/// <summary>
	/// Splits a text by a delimiter into its non-empty elements, read in order with nextElement;
	/// elements can also be added at the end and joined again with toString.
	/// </summary>
	public class ReusableStringTokenizer {
		private string delimiter;
		private List<string> elements;
		private int position;

		public ReusableStringTokenizer(string text, string delimiter) {
			this.delimiter = delimiter ?? string.Empty;
			this.elements = new List<string>();
			this.position = 0;
			if(!string.IsNullOrEmpty(text)) {
				string[] fragments = string.IsNullOrEmpty(this.delimiter)
					? new string[] { text }
					: text.Split(new string[] { this.delimiter }, System.StringSplitOptions.RemoveEmptyEntries);
				elements.AddRange(fragments);
			}
		}

		public bool hasMoreElements() {
			return position < elements.Count;
		}

		public string nextElement() {
			return elements[position++];
		}

		public void clear() {
			elements.Clear();
			position = 0;
		}

		public void insertAtTheEnd(string element) {
			elements.Add(element);
		}

		public string toString() {
			return string.Join(delimiter, elements.ToArray());
		}

		/// <summary>
		/// Joins the items of a collection with the delimiter (a single value gives its text).
		/// </summary>
		public string toString(object items) {
			IEnumerable enumerable = items as IEnumerable;
			if(null == items) {
				return string.Empty;
			}
			if(items is string || null == enumerable) {
				return items.ToString();
			}
			StringBuilder builder = new StringBuilder();
			bool first = true;
			foreach(object item in enumerable) {
				if(!first) {
					builder.Append(delimiter);
				}
				builder.Append(item);
				first = false;
			}
			return builder.ToString();
		}
	}
}
