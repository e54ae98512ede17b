// Stand-in for the SecurePlayerPrefs plug-in: the same calls as PlayerPrefs, its values kept
// through PlayerPrefs. Every value is stored as text, so a key written as a string reads back
// as a number and the other way round.
using System.Globalization;
using UnityEngine;

public static class SecurePlayerPrefs
{
    const string PREFIX = "secure.";

    public static bool HasKey(string _key)
    {
        return PlayerPrefs.HasKey(PREFIX + _key);
    }

    public static void DeleteKey(string _key)
    {
        PlayerPrefs.DeleteKey(PREFIX + _key);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static string GetString(string _key)
    {
        return PlayerPrefs.GetString(PREFIX + _key, "");
    }

    public static void SetString(string _key, string _value)
    {
        PlayerPrefs.SetString(PREFIX + _key, _value);
    }

    public static int GetInt(string _key)
    {
        int value;
        return int.TryParse(GetString(_key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    public static void SetInt(string _key, int _value)
    {
        SetString(_key, _value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string _key)
    {
        float value;
        return float.TryParse(GetString(_key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
    }

    public static void SetFloat(string _key, float _value)
    {
        SetString(_key, _value.ToString("R", CultureInfo.InvariantCulture));
    }
}
