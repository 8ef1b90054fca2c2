/*
 * Wraps PlayerPrefs with lower-cased keys and a registry of every key written through the setters,
 * together with its value type. The registry is stored as one string under keyPrefix and reparsed
 * from PlayerPrefs before each write. A setter refuses to store a value whose type differs from
 * the key's registered type. Getters read PlayerPrefs directly with fixed defaults and never
 * consult the registry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public static class AyPrefs
{
    public enum DataType { INT, STRING, FLOAT, BOOL };

    [Serializable]
    public class AyPrefsKey : IEquatable<AyPrefsKey>
    {
        public string key;
        public DataType type;

        /// <summary>
        /// Compares only key, so List.Contains and IndexOf find an entry whatever its type.
        /// </summary>
        public bool Equals(AyPrefsKey apk)
        {
            return key == apk.key;
        }
    }

    [SerializeField]
    static List<AyPrefsKey> keyList;
    public static List<AyPrefsKey> KeyList { get { return keyList; } }

    static string keyPrefix = "ayprefs_keys";
    /// <summary>
    /// Set after the first successful parse; UpdateKeys parses only while it is still false.
    /// </summary>
    static bool parsedKeys = false;

    static Dictionary<System.Type, DataType> typeDict;
    /// <summary>
    /// double maps to FLOAT, so SetObject stores a double as a float.
    /// </summary>
    static AyPrefs()
    {
        var dic = new Dictionary<System.Type, DataType>();
        dic.Add(typeof(int), DataType.INT);
        dic.Add(typeof(string), DataType.STRING);
        dic.Add(typeof(float), DataType.FLOAT);
        dic.Add(typeof(double), DataType.FLOAT);
        dic.Add(typeof(bool), DataType.BOOL);
        typeDict = dic;
    }

    public static void RefreshKeys()
    {
        ParseKeys();
    }

    /// <summary>
    /// Rewrites the whole registry for each new key, in the form "score,INT;name,STRING", escaping
    /// commas and semicolons inside keys.
    /// </summary>
    private static void UpdateKeys(AyPrefsKey key)
    {
        //parse if not done yet
        if (!parsedKeys)
        {
            ParseKeys();
        }

        if (!keyList.Contains(key))
        {
            //add pref
            keyList.Add(key);

            string keyString = string.Empty;
            //rewrite whole bin
            for (int i = 0; i < keyList.Count; i++)
            {
                keyString = keyString + keyList[i].key.Replace(",", "%2C").Replace(";", "%3B") + "," + keyList[i].type.ToString(); // keys are lower case: no key holds "%2C" or "%3B"
                if (i != keyList.Count - 1)
                    keyString += ";";
            }
            PlayerPrefs.SetString(keyPrefix, keyString);
        }
    }

    /// <summary>
    /// Replaces keyList on every call and unescapes keys; an empty stored string leaves an empty
    /// list.
    /// </summary>
    private static void ParseKeys()
    {
        //get keys
        string dataString = PlayerPrefs.GetString(keyPrefix, string.Empty);

        //create new if not exist
        keyList = new List<AyPrefsKey>();

        //return if empty
        if (string.IsNullOrEmpty(dataString)) 
            return;

        //parse
        string[] prefStrings = dataString.Split(';');
        foreach (string prefString in prefStrings)
        {
            var prefArray = prefString.Split(',');

            keyList.Add(new AyPrefsKey()
            {
                key = prefArray[0].Replace("%2C", ",").Replace("%3B", ";"),
                type = (DataType)Enum.Parse(typeof(DataType), prefArray[1])
            });
        }

        //parsed!
        parsedKeys = true;
    }

    public static bool SetInt(string key, int val = 0)
    {
        return SetValue(key, val, DataType.INT);
    }

    public static bool SetString(string key, string val = null)
    {
        return SetValue(key, val, DataType.STRING);
    }

    public static bool SetFloat(string key, float val = 0f)
    {
        return SetValue(key, val, DataType.FLOAT);
    }

    public static bool SetBool(string key, bool val = false)
    {
        return SetValue(key, val, DataType.BOOL);
    }

    /// <summary>
    /// Picks the DataType from typeDict by runtime type, so a value of any type other than int,
    /// string, float, double or bool throws KeyNotFoundException.
    /// </summary>
    public static bool SetObject(string key, object val)
    {
        AyLog.Log(val);
        AyLog.Log(val.GetType());
        return SetValue(key, val, typeDict[val.GetType()]);
    }

    private static bool SetValue(string key, object val, DataType type)
    {
        ParseKeys();

        var k = new AyPrefsKey() { key = key.ToLower(), type = type };
        // For example, with "Score" registered as INT, SetString("score", ...) logs a warning and
        // returns false without writing anything.
        if (keyList.Contains(k) && keyList[keyList.IndexOf(k)].type != k.type)
        {
            AyLog.LogWarning("Key <" + key + "> does already exist as < " + k.type + ">");
            return false;
        }
        UpdateKeys(k);

        switch (type)
        {
            case DataType.BOOL:
                // Bools are stored as 1 or 0, which GetBool compares with 1.
                PlayerPrefs.SetInt(key.ToLower(), Convert.ToBoolean(val) ? 1 : 0);
                break;
            case DataType.FLOAT:
                PlayerPrefs.SetFloat(key.ToLower(), (float)Convert.ToDouble(val));
                break;
            case DataType.INT:
                PlayerPrefs.SetInt(key.ToLower(), Convert.ToInt32(val));
                break;
            case DataType.STRING:
                PlayerPrefs.SetString(key.ToLower(), Convert.ToString(val));
                break;
        }

        return true;
    }

    /// <summary>
    /// A key never written reads 0, so an unset bundle version key in AssetBundleLoader reads 0.
    /// </summary>
    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key.ToLower(), 0);
    }

    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(key.ToLower(), null);
    }

    public static float GetFloat(string key)
    {
        return PlayerPrefs.GetFloat(key.ToLower(), 0f);
    }

    public static bool GetBool(string key)
    {
        return PlayerPrefs.GetInt(key.ToLower(), 0) == 1;
    }
}
