// Stands in for PlayerPrefsX, the game's PlayerPrefs helper: bools, ints, floats and strings,
// and int and string arrays, all stored over UnityEngine.PlayerPrefs, with the overloads the
// game calls. Bools are ints 0/1. The last bool argument the game passes (true only for the
// redeemed gift codes, and always the same for a key's reads and writes) is taken as "encoded":
// such a value is kept as a Base64 string, so it is not plain text among the prefs; read it
// with the same flag. An int array is kept as "1|2|3", a string array as each string's length,
// ':' and the string ("5:Alice3:Bob"). A missing array reads as an empty one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class PlayerPrefsX
{
    public static void SetBool(string key, bool value, bool encoded = false)
    {
        SetInt(key, value ? 1 : 0, encoded);
    }

    public static bool GetBool(string key, bool defaultValue = false, bool encoded = false)
    {
        return GetInt(key, defaultValue ? 1 : 0, encoded) != 0;
    }

    public static void SetInt(string key, int value, bool encoded = false)
    {
        if (encoded)
        {
            PlayerPrefs.SetString(key, Encode(value.ToString(CultureInfo.InvariantCulture)));
        }
        else
        {
            PlayerPrefs.SetInt(key, value);
        }
    }

    public static int GetInt(string key, bool encoded)
    {
        return GetInt(key, 0, encoded);
    }

    public static int GetInt(string key, int defaultValue = 0, bool encoded = false)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        if (encoded)
        {
            return int.Parse(Decode(PlayerPrefs.GetString(key)), CultureInfo.InvariantCulture);
        }
        return PlayerPrefs.GetInt(key);
    }

    public static void SetFloat(string key, float value, bool encoded)
    {
        if (encoded)
        {
            PlayerPrefs.SetString(key, Encode(value.ToString("R", CultureInfo.InvariantCulture)));
        }
        else
        {
            PlayerPrefs.SetFloat(key, value);
        }
    }

    public static float GetFloat(string key, float defaultValue, bool encoded = false)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        if (encoded)
        {
            return float.Parse(Decode(PlayerPrefs.GetString(key)), CultureInfo.InvariantCulture);
        }
        return PlayerPrefs.GetFloat(key);
    }

    public static void SetString(string key, string value, bool encoded)
    {
        PlayerPrefs.SetString(key, encoded ? Encode(value) : value);
    }

    public static string GetString(string key, string defaultValue, bool encoded)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return defaultValue;
        }
        string stored = PlayerPrefs.GetString(key);
        return encoded ? Decode(stored) : stored;
    }

    public static void SetIntArray(string key, int[] values)
    {
        string[] parts = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            parts[i] = values[i].ToString(CultureInfo.InvariantCulture);
        }
        PlayerPrefs.SetString(key, string.Join("|", parts));
    }

    public static int[] GetIntArray(string key)
    {
        string stored = PlayerPrefs.GetString(key, "");
        if (stored.Length == 0)
        {
            return new int[0];
        }
        string[] parts = stored.Split('|');
        int[] values = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            values[i] = int.Parse(parts[i], CultureInfo.InvariantCulture);
        }
        return values;
    }

    public static void SetStringArray(string key, string[] values)
    {
        StringBuilder sb = new StringBuilder();
        foreach (string value in values)
        {
            string s = value ?? "";
            sb.Append(s.Length.ToString(CultureInfo.InvariantCulture)).Append(':').Append(s);
        }
        PlayerPrefs.SetString(key, sb.ToString());
    }

    public static string[] GetStringArray(string key)
    {
        string stored = PlayerPrefs.GetString(key, "");
        List<string> values = new List<string>();
        int pos = 0;
        while (pos < stored.Length)
        {
            int colon = stored.IndexOf(':', pos);
            int length = int.Parse(stored.Substring(pos, colon - pos), CultureInfo.InvariantCulture);
            values.Add(stored.Substring(colon + 1, length));
            pos = colon + 1 + length;
        }
        return values.ToArray();
    }

    static string Encode(string value)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));
    }

    static string Decode(string stored)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(stored));
    }
}
