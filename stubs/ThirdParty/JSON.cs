// Stand-in for the game's one-file JSON library (global class JSON): converts between JSON text and
// Hashtable / ArrayList / string / double / bool / null. Parsing is handed to System.Text.Json
// (JsonDocument) and writing to Utf8JsonWriter.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSON
{
	/// <summary>
	/// Parses JSON text: objects become Hashtable, arrays ArrayList, numbers double. Invalid text
	/// gives null.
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
				return ToValue(document.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	/// <summary>
	/// Writes a value (IDictionary, IList or array, string, bool, number or null) as JSON text.
	/// Other objects are written as their ToString().
	/// </summary>
	public static string JsonEncode(object json)
	{
		JsonWriterOptions options = new JsonWriterOptions();
		options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
		using (MemoryStream stream = new MemoryStream())
		{
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
			{
				WriteValue(writer, json);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}

	private static object ToValue(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					table[property.Name] = ToValue(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(ToValue(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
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
		else if (value is int)
		{
			writer.WriteNumberValue((int)value);
		}
		else if (value is long)
		{
			writer.WriteNumberValue((long)value);
		}
		else if (value is float)
		{
			writer.WriteNumberValue((float)value);
		}
		else if (value is double)
		{
			writer.WriteNumberValue((double)value);
		}
		else if (value is decimal)
		{
			writer.WriteNumberValue((decimal)value);
		}
		else if (value is IDictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				writer.WritePropertyName(entry.Key.ToString());
				WriteValue(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is IList)
		{
			writer.WriteStartArray();
			foreach (object item in (IList)value)
			{
				WriteValue(writer, item);
			}
			writer.WriteEndArray();
		}
		else
		{
			writer.WriteStringValue(value.ToString());
		}
	}
}
