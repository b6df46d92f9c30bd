// Stand-in for the "JSONObject" JSON reader class (global namespace) that the request parsers use; text work done by System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	static readonly JsonDocumentOptions Options = new JsonDocumentOptions
	{
		AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256
	};

	static readonly JsonSerializerOptions Writer = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public Type type = Type.NULL;
	// Children of an OBJECT (values, in document order, paired with keys) or an ARRAY; empty for other types.
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;   // set for STRING only (unescaped text)
	public float n;      // set for NUMBER only
	public bool b;       // set for BOOL only

	public JSONObject() { }

	// Invalid, empty or null text gives a NULL-type object.
	public JSONObject(string text) { Parse(text); }

	// maxDepth / storeExcessLevels / strict are accepted for the call's sake; the parse is always full and standard.
	public JSONObject(string text, int maxDepth, bool storeExcessLevels, bool strict) { Parse(text); }

	JSONObject(JsonElement e) { Fill(e); }

	public bool IsNull => type == Type.NULL;

	public int Count => list.Count;

	void Parse(string text)
	{
		if (string.IsNullOrWhiteSpace(text)) return;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(text.Trim().TrimStart('\uFEFF'), Options))
				Fill(doc.RootElement);
		}
		catch (JsonException)
		{
			type = Type.NULL; str = null; n = 0; b = false; list.Clear(); keys.Clear();
		}
	}

	void Fill(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				foreach (JsonProperty p in e.EnumerateObject()) { keys.Add(p.Name); list.Add(new JSONObject(p.Value)); }
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				foreach (JsonElement c in e.EnumerateArray()) list.Add(new JSONObject(c));
				break;
			case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
			case JsonValueKind.Number: type = Type.NUMBER; n = (float)e.GetDouble(); break;
			case JsonValueKind.True: type = Type.BOOL; b = true; break;
			case JsonValueKind.False: type = Type.BOOL; b = false; break;
			default: type = Type.NULL; break;
		}
	}

	// The simple (string, number, bool) members of an OBJECT as text; nulls, objects and arrays are left out.
	public Dictionary<string, string> ToDictionary()
	{
		var d = new Dictionary<string, string>();
		if (type != Type.OBJECT) return d;
		for (int i = 0; i < list.Count && i < keys.Count; i++)
		{
			JSONObject v = list[i];
			switch (v.type)
			{
				case Type.STRING: d[keys[i]] = v.str; break;
				case Type.NUMBER: d[keys[i]] = v.n.ToString(CultureInfo.InvariantCulture); break;
				case Type.BOOL: d[keys[i]] = v.b.ToString(); break;
			}
		}
		return d;
	}

	// The value written back as compact JSON.
	public override string ToString()
	{
		switch (type)
		{
			case Type.STRING: return JsonSerializer.Serialize(str, Writer);
			case Type.NUMBER: return n.ToString(CultureInfo.InvariantCulture);
			case Type.BOOL: return b ? "true" : "false";
			case Type.OBJECT:
			{
				var parts = new List<string>();
				for (int i = 0; i < list.Count; i++) parts.Add(JsonSerializer.Serialize(keys[i], Writer) + ":" + list[i]);
				return "{" + string.Join(",", parts) + "}";
			}
			case Type.ARRAY: return "[" + string.Join(",", list) + "]";
			default: return "null";
		}
	}
}
