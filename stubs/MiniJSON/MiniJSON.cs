// Stand-in for the MiniJSON library: JSON text to and from plain objects, parsing handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

/// <summary>
/// Turns JSON text into dictionaries, lists, strings, numbers and booleans by walking a
/// System.Text.Json document recursively, and writes such objects back out through Utf8JsonWriter.
/// A failed parse turns the parser's zero-based line and byte offset into a character index, kept
/// in one static field that GetLastErrorIndex reads. A successful decode resets that field to -1,
/// but null or empty text returns before touching it, so the previous value stays.
/// </summary>
public static class MiniJSON
{
	private static int lastErrorIndex = -1;

	/// <summary>
	/// Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, integers int (long when
	/// they do not fit), other numbers float. Null or empty text gives null; bad text gives null and
	/// sets GetLastErrorIndex.
	/// </summary>
	public static object JsonDecode(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				object value = ToObject(document.RootElement);
				lastErrorIndex = -1;
				return value;
			}
		}
		catch (JsonException ex)
		{
			lastErrorIndex = CharIndex(json, ex.LineNumber, ex.BytePositionInLine);
			return null;
		}
	}

	/// <summary>
	/// Character index in the last decoded text where parsing failed, -1 when it succeeded.
	/// </summary>
	public static int GetLastErrorIndex()
	{
		return lastErrorIndex;
	}

	public static string JsonEncode(object json)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
			{
				WriteValue(writer, json);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	private static object ToObject(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dictionary[property.Name] = ToObject(property.Value);
				}
				return dictionary;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				int intValue;
				if (element.TryGetInt32(out intValue))
				{
					return intValue;
				}
				long longValue;
				if (element.TryGetInt64(out longValue))
				{
					return longValue;
				}
				return (float)element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	// JsonException gives a zero-based line and a byte offset in that line.
	private static int CharIndex(string json, long? lineNumber, long? bytePositionInLine)
	{
		if (lineNumber == null || bytePositionInLine == null)
		{
			return 0;
		}
		int lineStart = 0;
		for (long line = 0; line < lineNumber.Value; line++)
		{
			int newLine = json.IndexOf('\n', lineStart);
			if (newLine < 0)
			{
				return json.Length;
			}
			lineStart = newLine + 1;
		}
		int lineEnd = json.IndexOf('\n', lineStart);
		byte[] lineBytes = Encoding.UTF8.GetBytes(json.Substring(lineStart, (lineEnd < 0 ? json.Length : lineEnd) - lineStart));
		int byteCount = (int)Math.Min(bytePositionInLine.Value, lineBytes.Length);
		return lineStart + Encoding.UTF8.GetCharCount(lineBytes, 0, byteCount);
	}

	private static void WriteValue(Utf8JsonWriter writer, object value)
	{
		if (value == null)
		{
			writer.WriteNullValue();
		}
		else if (value is string)
		{
			writer.WriteStringValue((string)value);
		}
		else if (value is bool)
		{
			writer.WriteBooleanValue((bool)value);
		}
		else if (value is IDictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				WriteValue(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is IEnumerable)
		{
			writer.WriteStartArray();
			foreach (object item in (IEnumerable)value)
			{
				WriteValue(writer, item);
			}
			writer.WriteEndArray();
		}
		else if (value is float)
		{
			writer.WriteNumberValue((float)value);
		}
		else if (value is double)
		{
			writer.WriteNumberValue((double)value);
		}
		else if (value is int || value is long || value is short || value is sbyte || value is byte || value is ushort || value is uint)
		{
			writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
		}
		else
		{
			writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}
}
