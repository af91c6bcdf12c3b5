// Stand-in for MiniJSON (outside JSON code the game shipped): jsonEncode/jsonDecode over Hashtable and
// ArrayList. Parsing is handed to System.Text.Json; encoding is written here.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

public static class MiniJSON
{
    /// <summary>
    /// Objects become Hashtable, arrays ArrayList, whole numbers int (long when too big), fractions
    /// double. Returns null for invalid JSON.
    /// </summary>
    public static object jsonDecode(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                return FromElement(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string jsonEncode(object value)
    {
        StringBuilder sb = new StringBuilder();
        Encode(value, sb);
        return sb.ToString();
    }

    private static object FromElement(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable ht = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    ht[p.Name] = FromElement(p.Value);
                }
                return ht;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(FromElement(item));
                }
                return list;
            case JsonValueKind.String:
                return e.GetString();
            // Whole numbers come back boxed as int or long here, unlike the public MiniJSON, which
            // parses every number into a double, so unboxing such a value as double throws in this
            // stub.
            case JsonValueKind.Number:
                if (e.TryGetInt32(out int i))
                {
                    return i;
                }
                if (e.TryGetInt64(out long l))
                {
                    return l;
                }
                return e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }

    private static void Encode(object value, StringBuilder sb)
    {
        if (value == null)
        {
            sb.Append("null");
        }
        else if (value is string || value is char)
        {
            EncodeString(value.ToString(), sb);
        }
        else if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
        }
        else if (value is Enum)
        {
            sb.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
        }
        else if (value is IDictionary)
        {
            IDictionary dict = (IDictionary)value;
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dict)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                EncodeString(entry.Key.ToString(), sb);
                sb.Append(':');
                Encode(entry.Value, sb);
            }
            sb.Append('}');
        }
        else if (value is IList)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in (IList)value)
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                Encode(item, sb);
            }
            sb.Append(']');
        }
        else if (value.GetType().IsPrimitive || value is decimal)
        {
            sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        else
        {
            // The game's JsonInterface (not visible from here): public ToJsonObject(Hashtable).
            MethodInfo toJson = value.GetType().GetMethod("ToJsonObject", new Type[] { typeof(Hashtable) });
            if (toJson != null)
            {
                Hashtable ht = new Hashtable();
                toJson.Invoke(value, new object[] { ht });
                Encode(ht, sb);
            }
            else
            {
                EncodeString(value.ToString(), sb);
            }
        }
    }

    private static void EncodeString(string s, StringBuilder sb)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    break;
            }
        }
        sb.Append('"');
    }
}
