// Stand-in for the game's backend server: the JSON reader and writer it uses for its data files and replies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BackendStandIn
{
	/// <summary>
	/// Objects read as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, whole numbers as int
	/// (long when too big), other numbers as double. Written floats always carry a decimal point, so the
	/// client reads them back as floats and whole numbers as ints.
	/// </summary>
	internal static class Json
	{
		public static object Decode(string text)
		{
			int pos = 0;
			object value = ReadValue(text, ref pos);
			SkipSpace(text, ref pos);
			if (pos != text.Length)
				throw new FormatException("JSON: extra text at " + pos);
			return value;
		}

		static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		static object ReadValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON: unexpected end");
			char c = s[pos];
			if (c == '{')
			{
				var dict = new Dictionary<string, object>();
				pos++;
				SkipSpace(s, ref pos);
				if (s[pos] == '}')
				{
					pos++;
					return dict;
				}
				while (true)
				{
					SkipSpace(s, ref pos);
					string key = ReadString(s, ref pos);
					SkipSpace(s, ref pos);
					if (s[pos] != ':')
						throw new FormatException("JSON: ':' expected at " + pos);
					pos++;
					dict[key] = ReadValue(s, ref pos);
					SkipSpace(s, ref pos);
					if (s[pos] == ',')
					{
						pos++;
						continue;
					}
					if (s[pos] == '}')
					{
						pos++;
						return dict;
					}
					throw new FormatException("JSON: ',' or '}' expected at " + pos);
				}
			}
			if (c == '[')
			{
				var list = new List<object>();
				pos++;
				SkipSpace(s, ref pos);
				if (s[pos] == ']')
				{
					pos++;
					return list;
				}
				while (true)
				{
					list.Add(ReadValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (s[pos] == ',')
					{
						pos++;
						continue;
					}
					if (s[pos] == ']')
					{
						pos++;
						return list;
					}
					throw new FormatException("JSON: ',' or ']' expected at " + pos);
				}
			}
			if (c == '"')
				return ReadString(s, ref pos);
			if (string.CompareOrdinal(s, pos, "true", 0, 4) == 0)
			{
				pos += 4;
				return true;
			}
			if (string.CompareOrdinal(s, pos, "false", 0, 5) == 0)
			{
				pos += 5;
				return false;
			}
			if (string.CompareOrdinal(s, pos, "null", 0, 4) == 0)
			{
				pos += 4;
				return null;
			}
			int start = pos;
			while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
				pos++;
			string number = s.Substring(start, pos - start);
			if (number.Length == 0)
				throw new FormatException("JSON: value expected at " + start);
			if (number.IndexOfAny(".eE".ToCharArray()) < 0)
			{
				long l = long.Parse(number, CultureInfo.InvariantCulture);
				if (l >= int.MinValue && l <= int.MaxValue)
					return (int)l;
				return l;
			}
			return double.Parse(number, CultureInfo.InvariantCulture);
		}

		static string ReadString(string s, ref int pos)
		{
			if (s[pos] != '"')
				throw new FormatException("JSON: string expected at " + pos);
			pos++;
			var sb = new StringBuilder();
			while (s[pos] != '"')
			{
				char c = s[pos++];
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				char e = s[pos++];
				switch (e)
				{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					sb.Append((char)Convert.ToInt32(s.Substring(pos, 4), 16));
					pos += 4;
					break;
				default: sb.Append(e); break;
				}
			}
			pos++;
			return sb.ToString();
		}

		public static string Encode(object value)
		{
			var sb = new StringBuilder();
			Write(sb, value);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, object value)
		{
			if (value == null)
			{
				sb.Append("null");
			}
			else if (value is string)
			{
				WriteString(sb, (string)value);
			}
			else if (value is bool)
			{
				sb.Append((bool)value ? "true" : "false");
			}
			else if (value is float || value is double)
			{
				string text = Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture);
				if (text.IndexOfAny(".eE".ToCharArray()) < 0)
					text += ".0";
				sb.Append(text);
			}
			else if (value is int || value is long || value is short || value is byte)
			{
				sb.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
			}
			else if (value is IDictionary)
			{
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					if (!first)
						sb.Append(',');
					first = false;
					WriteString(sb, entry.Key.ToString());
					sb.Append(':');
					Write(sb, entry.Value);
				}
				sb.Append('}');
			}
			else if (value is IEnumerable)
			{
				sb.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)value)
				{
					if (!first)
						sb.Append(',');
					first = false;
					Write(sb, item);
				}
				sb.Append(']');
			}
			else
			{
				WriteString(sb, value.ToString());
			}
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}
	}
}
