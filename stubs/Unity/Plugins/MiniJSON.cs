// Stand-in for MiniJSON: Json.Deserialize / Serialize with Dictionary<string, object>,
// List<object>, string, long (integers), double (other numbers), bool and null, handing on to
// System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Returns null for null or malformed text, as MiniJSON does.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement); }
            catch (JsonException) { return null; }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    if (e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                using (var writer = new Utf8JsonWriter(stream, options))
                    Write(writer, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object obj)
        {
            switch (obj)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case char c: w.WriteStringValue(c.ToString()); break;
                case bool b: w.WriteBooleanValue(b); break;
                case IDictionary d:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in d) { w.WritePropertyName(entry.Key.ToString()); Write(w, entry.Value); }
                    w.WriteEndObject();
                    break;
                case IEnumerable<KeyValuePair<string, object>> pairs:
                    w.WriteStartObject();
                    foreach (var pair in pairs) { w.WritePropertyName(pair.Key); Write(w, pair.Value); }
                    w.WriteEndObject();
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list) Write(w, item);
                    w.WriteEndArray();
                    break;
                // NaN and infinities make Utf8JsonWriter throw ArgumentException here, while
                // MiniJSON writes them through ToString.
                case float f: w.WriteNumberValue(f); break;
                case double db: w.WriteNumberValue(db); break;
                case decimal m: w.WriteNumberValue(m); break;
                case ulong ul: w.WriteNumberValue(ul); break;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteNumberValue(Convert.ToInt64(obj)); break;
                default: w.WriteStringValue(obj.ToString()); break;
            }
        }
    }
}
