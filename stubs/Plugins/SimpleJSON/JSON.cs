// Stand-in for SimpleJSON's JSON.Parse, and the bridge that hands the plug-in's reading and writing on to
// System.Text.Json (JsonDocument to read, Utf8JsonWriter to write). Reading allows comments and trailing commas.
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>The node tree of the JSON text; null for empty or malformed text (malformed text is logged).</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            try
            {
                using (var doc = JsonDocument.Parse(aJSON.TrimStart('\uFEFF'), JsonText.ReadOptions))
                    return JsonText.FromElement(doc.RootElement);
            }
            catch (JsonException e)
            {
                UnityEngine.Debug.LogWarning("SimpleJSON: cannot parse JSON text: " + e.Message);
                return null;
            }
        }
    }

    internal static class JsonText
    {
        internal static readonly JsonDocumentOptions ReadOptions =
            new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        static readonly JsonWriterOptions writeOptions =
            new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static JSONNode Read(Stream stream)
        {
            using (var doc = JsonDocument.Parse(stream, ReadOptions))
                return FromElement(doc.RootElement);
        }

        internal static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONClass();
                    foreach (var p in e.EnumerateObject()) obj[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (var item in e.EnumerateArray()) arr.Add(FromElement(item));
                    return arr;
                case JsonValueKind.String: return new JSONValue(e.GetString(), JSONValue.Kind.String);
                case JsonValueKind.Number: return new JSONValue(e.GetRawText(), JSONValue.Kind.Number);
                case JsonValueKind.True: return new JSONValue("true", JSONValue.Kind.Bool);
                case JsonValueKind.False: return new JSONValue("false", JSONValue.Kind.Bool);
                default: return new JSONValue(null, JSONValue.Kind.Null);
            }
        }

        internal static string Write(JSONNode node)
        {
            if (node is JSONMissing missing && missing.Made is null) return "";
            using (var buffer = new MemoryStream())
            {
                Write(node, buffer);
                return Encoding.UTF8.GetString(buffer.ToArray());
            }
        }

        /// <summary>
        /// This writes UTF-8 JSON text, while SimpleJSON's own SaveToStream and LoadFromStream use
        /// its binary format, so a stream written by one cannot be read by the other.
        /// </summary>
        internal static void Write(JSONNode node, Stream stream)
        {
            using (var writer = new Utf8JsonWriter(stream, writeOptions))
                Write(node, writer);
        }

        static void Write(JSONNode node, Utf8JsonWriter w)
        {
            switch ((object)node) // (object): JSONNode's conversion to string would make this a switch on strings
            {
                case JSONMissing missing:
                    if (missing.Made is null) w.WriteNullValue();
                    else Write(missing.Made, w);
                    break;
                case JSONClass obj:
                    w.WriteStartObject();
                    foreach (var kv in obj)
                    {
                        w.WritePropertyName(kv.Key);
                        Write(kv.Value, w);
                    }
                    w.WriteEndObject();
                    break;
                case JSONArray arr:
                    w.WriteStartArray();
                    foreach (var item in arr.Children) Write(item, w);
                    w.WriteEndArray();
                    break;
                case JSONValue v when v.kind == JSONValue.Kind.Number: w.WriteRawValue(v.text); break;
                case JSONValue v when v.kind == JSONValue.Kind.Bool: w.WriteBooleanValue(v.text == "true"); break;
                case JSONValue v when v.kind == JSONValue.Kind.String: w.WriteStringValue(v.text); break;
                default: w.WriteNullValue(); break;
            }
        }
    }
}
