// Stand-in for the MiniJSON plugin (GardeFen's cache format), handing the work to Newtonsoft.Json.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
	/// <summary>
	/// Objects become Hashtable, arrays ArrayList, numbers double; null when the text does not parse.
	/// </summary>
	public static object JsonDecode(string json)
	{
		if(string.IsNullOrEmpty(json)) {
			return null;
		}
		try {
			JsonTextReader reader = new JsonTextReader(new StringReader(json));
			reader.DateParseHandling = DateParseHandling.None;
			JToken token = JToken.ReadFrom(reader);
			if(reader.Read()) {
				return null;
			}
			return ToPlain(token);
		} catch(JsonException) {
			return null;
		}
	}

	public static string JsonEncode(object json)
	{
		return JsonConvert.SerializeObject(json);
	}

	static object ToPlain(JToken token)
	{
		switch(token.Type) {
		case JTokenType.Object:
			Hashtable table = new Hashtable();
			foreach(JProperty property in ((JObject)token).Properties()) {
				table[property.Name] = ToPlain(property.Value);
			}
			return table;
		case JTokenType.Array:
			ArrayList list = new ArrayList();
			foreach(JToken item in (JArray)token) {
				list.Add(ToPlain(item));
			}
			return list;
		case JTokenType.Integer:
		case JTokenType.Float:
			return token.ToObject<double>();
		case JTokenType.Boolean:
			return (bool)token;
		case JTokenType.Null:
			return null;
		default:
			return (string)token;
		}
	}
}
