/*
 * Converts config ScriptableObjects to string keys and back through the two lookup tables on
 * ConfigTables.I. A null object maps to an empty string, and an empty string maps back to null.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ConfigExtend
{
    public static string Serialize(this ScriptableObject _so)
    {
        if (_so == null)
        {
            return "";
        }
        return ConfigTables.I.guidDict[_so];
    }
    
    public static T Deserialize<T>(this string _jsonStr)   where T : ScriptableObject
    {
        if (string.IsNullOrEmpty(_jsonStr))
        {
            return default;
        }
        // The as cast gives null when the stored object is of another type.
        return ConfigTables.I.configDict.GetValueOrDefault(_jsonStr, default) as T;
    }
}
