// Replacement for the vendored MiniJSON, in its shape: an object reads as Dictionary<string, object>,
// an array as List<object>, an integer as long and any other number as double. The parsing and
// writing are System.Text.Json's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrivaRo.MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Null when the text is not valid JSON, as MiniJSON answers.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument lDocument = JsonDocument.Parse(json))
				{
					return Read(lDocument.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Read(JsonElement lElement)
		{
			switch (lElement.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> lObject = new Dictionary<string, object>();
					foreach (JsonProperty lProperty in lElement.EnumerateObject())
					{
						lObject[lProperty.Name] = Read(lProperty.Value);
					}
					return lObject;
				case JsonValueKind.Array:
					List<object> lArray = new List<object>();
					foreach (JsonElement lItem in lElement.EnumerateArray())
					{
						lArray.Add(Read(lItem));
					}
					return lArray;
				case JsonValueKind.String:
					return lElement.GetString();
				case JsonValueKind.Number:
					long lLong;
					if (lElement.TryGetInt64(out lLong))
					{
						return lLong;
					}
					return lElement.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Dictionaries, lists and arrays, strings, numbers, bools and null; anything else is
		/// written as its ToString() text.
		/// </summary>
		public static string Serialize(object obj)
		{
			MemoryStream lStream = new MemoryStream();
			using (Utf8JsonWriter lWriter = new Utf8JsonWriter(lStream))
			{
				Write(lWriter, obj);
			}
			return Encoding.UTF8.GetString(lStream.ToArray());
		}

		private static void Write(Utf8JsonWriter lWriter, object lValue)
		{
			if (lValue == null)
			{
				lWriter.WriteNullValue();
			}
			else if (lValue is string || lValue is char)
			{
				lWriter.WriteStringValue(lValue.ToString());
			}
			else if (lValue is bool)
			{
				lWriter.WriteBooleanValue((bool)lValue);
			}
			else if (lValue is IDictionary)
			{
				lWriter.WriteStartObject();
				foreach (DictionaryEntry lEntry in (IDictionary)lValue)
				{
					lWriter.WritePropertyName(lEntry.Key.ToString());
					Write(lWriter, lEntry.Value);
				}
				lWriter.WriteEndObject();
			}
			else if (lValue is IEnumerable)
			{
				lWriter.WriteStartArray();
				foreach (object lItem in (IEnumerable)lValue)
				{
					Write(lWriter, lItem);
				}
				lWriter.WriteEndArray();
			}
			else if (lValue is float || lValue is double || lValue is decimal)
			{
				lWriter.WriteNumberValue(Convert.ToDouble(lValue, CultureInfo.InvariantCulture));
			}
			else if (lValue.GetType().IsPrimitive || lValue is Enum)
			{
				lWriter.WriteNumberValue(Convert.ToInt64(lValue, CultureInfo.InvariantCulture));
			}
			else
			{
				lWriter.WriteStringValue(lValue.ToString());
			}
		}
	}

	public static class JSONPresentationFormatter
	{
		/// <summary>
		/// The same JSON, indented for reading.
		/// </summary>
		public static string Format(string json)
		{
			return JsonNode.Parse(json).ToJsonString(new JsonSerializerOptions { WriteIndented = true });
		}
	}
}
