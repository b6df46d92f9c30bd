// Stand-in for the "MiniJSON" Json helper, under both names the scripts use (JalsaLio.MiniJSON.Json and Facebook.MiniJSON.Json); text work done by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace JalsaLio.MiniJSON
{
	public static class Json
	{
		static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions
		{
			AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256
		};

		static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true
		};

		// JSON text -> Dictionary<string,object> / List<object> / string / long / double / bool / null.
		// Null, empty or invalid text gives null.
		public static object Deserialize(string json)
		{
			if (string.IsNullOrWhiteSpace(json)) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json.Trim().TrimStart('\uFEFF'), ReadOptions))
					return ToObject(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (JsonElement c in e.EnumerateArray()) l.Add(ToObject(c));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long i;
					return e.TryGetInt64(out i) ? (object)i : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		// Dictionaries -> objects (keys as text), other enumerables -> arrays, strings/chars -> strings,
		// numbers -> numbers, bools -> bools, null -> null, anything else -> its ToString() as a string.
		public static string Serialize(object obj)
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new Utf8JsonWriter(ms, WriteOptions)) Write(w, obj);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case null: w.WriteNullValue(); return;
				case string s: w.WriteStringValue(s); return;
				case char c: w.WriteStringValue(c.ToString()); return;
				case bool b: w.WriteBooleanValue(b); return;
				// An enum is written as its number here, while the MiniJSON serializer writes
				// other types, enums included, as their ToString() text.
				case Enum en: w.WriteNumberValue(Convert.ToInt64(en, CultureInfo.InvariantCulture)); return;
				case float f: if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue(); return;
				case double d: if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNullValue(); return;
				case decimal m: w.WriteNumberValue(m); return;
				case ulong u: w.WriteNumberValue(u); return;
				case sbyte or byte or short or ushort or int or uint or long:
					w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry e in dict)
					{
						w.WritePropertyName(Convert.ToString(e.Key, CultureInfo.InvariantCulture) ?? "");
						Write(w, e.Value);
					}
					w.WriteEndObject();
					return;
				case IEnumerable seq:
					w.WriteStartArray();
					foreach (object item in seq) Write(w, item);
					w.WriteEndArray();
					return;
				default: w.WriteStringValue(v.ToString()); return;
			}
		}
	}
}

namespace Facebook.MiniJSON
{
	/// <summary>
	/// Only Deserialize is given here, while the Facebook SDK's MiniJSON class also offers
	/// Serialize.
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json) => JalsaLio.MiniJSON.Json.Deserialize(json);
	}
}
