// Stand-in for the game's JSON object helper (JSON, IJSONSerializable): parsing and writing are handed to Newtonsoft.Json (not the library itself).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public interface IJSONSerializable {
	string SerializeToJSON();
	void DeserializeFromJSON(string json);
}

/// <summary>
/// A JSON object as fields: nested objects are JSON, other values are what Newtonsoft.Json reads
/// (string, long, double, bool, null). A missing field reads as 0, false or null.
/// </summary>
public class JSON {
	public Dictionary<string, object> fields = new Dictionary<string, object>();

	public JSON() {
	}

	public JSON(string json) {
		JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
		fields = FromObject(JObject.Load(reader)).fields;
	}

	/// <summary>
	/// A value with an implicit conversion to JSON (such as BFInventory) is stored converted.
	/// </summary>
	public object this[string key] {
		set {
			MethodInfo cast = value == null || value is JSON ? null : value.GetType().GetMethod("op_Implicit", new Type[] { value.GetType() });
			fields[key] = cast != null && cast.ReturnType == typeof(JSON) ? cast.Invoke(null, new object[] { value }) : value;
		}
	}

	public string serialized {
		get { return ToToken(this).ToString(Formatting.None); }
	}

	public int ToInt(string key) {
		return Convert.ToInt32(Field(key), CultureInfo.InvariantCulture);
	}

	public long ToLong(string key) {
		return Convert.ToInt64(Field(key), CultureInfo.InvariantCulture);
	}

	public bool ToBoolean(string key) {
		return Convert.ToBoolean(Field(key), CultureInfo.InvariantCulture);
	}

	public string ToString(string key) {
		object value = Field(key);
		return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public JSON ToJSON(string key) {
		return Field(key) as JSON;
	}

	object Field(string key) {
		object value;
		fields.TryGetValue(key, out value);
		return value;
	}

	static JSON FromObject(JObject o) {
		JSON json = new JSON();
		foreach (JProperty p in o.Properties()) {
			json.fields[p.Name] = p.Value is JObject ? FromObject((JObject)p.Value) : (object)((JValue)p.Value).Value;
		}
		return json;
	}

	static JToken ToToken(object value) {
		JSON json = value as JSON;
		if (json == null) return value == null ? JValue.CreateNull() : JToken.FromObject(value);
		JObject o = new JObject();
		foreach (KeyValuePair<string, object> f in json.fields) o[f.Key] = ToToken(f.Value);
		return o;
	}
}
