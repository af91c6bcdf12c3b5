// Stand-in for NGUI's Localization (NGUI is not shipped): texts from a CSV with a KEY column and
// one column per language code; the chosen language is remembered in PlayerPrefs "Language".
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static readonly Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();

    public static string[] knownLanguages = new string[0];

    public static string language
    {
        get
        {
            string lang = PlayerPrefs.GetString("Language", "");
            if (Array.IndexOf(knownLanguages, lang) >= 0)
            {
                return lang;
            }
            return knownLanguages.Length > 0 ? knownLanguages[0] : "";
        }
        set
        {
            if (Array.IndexOf(knownLanguages, value) >= 0)
            {
                PlayerPrefs.SetString("Language", value);
            }
        }
    }

    // The text of key in the current language (the first language's when that cell is empty);
    // the key itself when it is unknown.
    public static string Get(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return "";
        }
        string[] values;
        if (!mDictionary.TryGetValue(key, out values))
        {
            return key;
        }
        int i = Array.IndexOf(knownLanguages, language);
        if (i >= 0 && i < values.Length && values[i] != "")
        {
            return values[i];
        }
        return values.Length > 0 && values[0] != "" ? values[0] : key;
    }

    // Replaces all texts with those of the CSV: header "KEY,en,de,...", then one row per key.
    public static bool LoadCSV(string csv)
    {
        List<List<string>> rows = ParseCsv(csv);
        if (rows.Count == 0 || rows[0].Count < 2)
        {
            return false;
        }
        knownLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        mDictionary.Clear();
        for (int r = 1; r < rows.Count; r++)
        {
            List<string> row = rows[r];
            if (row[0] != "")
            {
                mDictionary[row[0]] = row.GetRange(1, row.Count - 1).ToArray();
            }
        }
        return true;
    }

    // RFC 4180 style: quoted fields may hold commas, line breaks and doubled quotes.
    static List<List<string>> ParseCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        text = (text ?? "").TrimStart('\uFEFF');

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n')
            {
                EndRow(rows, ref row, field);
            }
            else if (c != '\r') field.Append(c);
        }
        EndRow(rows, ref row, field);
        return rows;
    }

    static void EndRow(List<List<string>> rows, ref List<string> row, StringBuilder field)
    {
        row.Add(field.ToString());
        field.Clear();
        if (row.Count > 1 || row[0] != "")
        {
            rows.Add(row);
        }
        row = new List<string>();
    }
}
