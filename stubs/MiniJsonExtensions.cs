// Stand-in for MiniJSON's extension methods: JSON text to nested Dictionary<string, object> and
// List<object> (numbers as long or double), and back. Newtonsoft.Json does the parsing and writing.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MiniJsonExtensions
{
    public static Dictionary<string, object> dictionaryFromJson(this string json)
    {
        if (json == null)
        {
            return null;
        }
        JsonTextReader reader = new JsonTextReader(new StringReader(json));
        // Date-like strings stay strings.
        reader.DateParseHandling = DateParseHandling.None;
        return ToObject(JToken.ReadFrom(reader)) as Dictionary<string, object>;
    }

    public static string toJson(this Dictionary<string, object> obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    private static object ToObject(JToken token)
    {
        if (token is JObject)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (JProperty p in ((JObject)token).Properties())
            {
                dict[p.Name] = ToObject(p.Value);
            }
            return dict;
        }
        if (token is JArray)
        {
            List<object> list = new List<object>();
            foreach (JToken t in (JArray)token)
            {
                list.Add(ToObject(t));
            }
            return list;
        }
        return ((JValue)token).Value;
    }
}
