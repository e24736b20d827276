// Replacement for the outside EncryptedPlayerPrefs script (not served anywhere): each value is
// kept through PlayerPrefs beside a check made from the keys, so a value changed outside the
// game reads back as the default.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs
{
    private static string[] s_keys = new string[0];

    public static void SetKeys(string[] keys) { s_keys = keys; }

    public static void SetInt(string key, int value) { SetValue(key, value.ToString(CultureInfo.InvariantCulture)); }
    public static void SetFloat(string key, float value) { SetValue(key, value.ToString("R", CultureInfo.InvariantCulture)); }
    public static void SetString(string key, string value) { SetValue(key, value); }

    public static int GetInt(string key, int defaultValue = 0)
    {
        string v = GetValue(key);
        return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        string v = GetValue(key);
        return v != null && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return GetValue(key) ?? defaultValue;
    }

    public static void Save() { PlayerPrefs.Save(); }

    private static void SetValue(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.SetString(key + "_check", Check(key, value));
    }

    private static string GetValue(string key)
    {
        if (!PlayerPrefs.HasKey(key)) return null;
        string value = PlayerPrefs.GetString(key, null);
        return value != null && PlayerPrefs.GetString(key + "_check") == Check(key, value) ? value : null;
    }

    private static string Check(string key, string value)
    {
        using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(string.Join("|", s_keys))))
        {
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(key + "=" + value)));
        }
    }
}
