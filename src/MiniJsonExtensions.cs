using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Reading helpers over what MiniJSON decodes: numbers come as int or double.
/// </summary>
public static class MiniJsonExtensions
{
    /// <summary>
    /// A fraction is cut off, e.g. 3.7 reads as 3.
    /// </summary>
    public static int GetInt32(this Hashtable json, string key)
    {
        object value = json[key];
        if (value is int)
        {
            return (int)value;
        }
        return (int)Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }

    public static float GetFloat(this Hashtable json, string key)
    {
        return Convert.ToSingle(json[key], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// true/false, or a number where anything but 0 is true.
    /// </summary>
    public static bool GetBoolean(this Hashtable json, string key)
    {
        return Convert.ToBoolean(json[key], CultureInfo.InvariantCulture);
    }

    public static string GetString(this Hashtable json, string key)
    {
        object value = json[key];
        return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static List<T> asList<T>(this ArrayList list)
    {
        List<T> result = new List<T>(list.Count);
        foreach (object item in list)
        {
            result.Add((T)item);
        }
        return result;
    }

    /// <summary>
    /// Each element is a hashtable read into a new T.
    /// </summary>
    public static List<T> toList<T>(this ArrayList list) where T : JsonInterface, new()
    {
        List<T> result = new List<T>(list.Count);
        foreach (object item in list)
        {
            T obj = new T();
            obj.FromJson((Hashtable)item);
            result.Add(obj);
        }
        return result;
    }

    public static T[] toArray<T>(this ArrayList list) where T : JsonInterface, new()
    {
        return toList<T>(list).ToArray();
    }

    /// <summary>
    /// Null when the text is not a JSON object.
    /// </summary>
    public static T toObject<T>(string json) where T : JsonInterface, new()
    {
        Hashtable ht = hashtableFromJson(json);
        if (ht == null)
        {
            return null;
        }
        T obj = new T();
        obj.FromJson(ht);
        return obj;
    }

    /// <summary>
    /// Null when the text is not a JSON object.
    /// </summary>
    public static Hashtable hashtableFromJson(this string json)
    {
        return MiniJSON.jsonDecode(json) as Hashtable;
    }
}
