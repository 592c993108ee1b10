// Stand-in for the game's backend server: the JSON reader and writer it uses for its data files and replies, handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BackendStandIn
{
	/// <summary>
	/// Objects read as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, whole numbers as int
	/// (long when too big), other numbers as double. Written floats always carry a decimal point, so the
	/// client reads them back as floats and whole numbers as ints.
	/// </summary>
	internal static class Json
	{
		static readonly JsonWriterOptions WRITER_OPTIONS = new JsonWriterOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static object Decode(string text)
		{
			using (JsonDocument document = JsonDocument.Parse(text))
				return Read(document.RootElement);
		}

		static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
					dict[property.Name] = Read(property.Value);
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
					list.Add(Read(item));
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				int i;
				long l;
				if (element.TryGetInt32(out i))
					return i;
				if (element.TryGetInt64(out l))
					return l;
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		public static string Encode(object value)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, WRITER_OPTIONS))
					Write(writer, value);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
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
			else if (value is float || value is double)
			{
				string text = Convert.ToString(value, CultureInfo.InvariantCulture);
				if (text.IndexOfAny(".eE".ToCharArray()) < 0)
					text += ".0";
				writer.WriteRawValue(text);
			}
			else if (value is int || value is long || value is short || value is byte)
			{
				writer.WriteNumberValue(Convert.ToInt64(value));
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
					Write(writer, item);
				writer.WriteEndArray();
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
