using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can serialize: it keeps its pairs as two parallel lists, keys[i] with
/// values[i], and builds the lookup from them on first use.
/// </summary>
[System.Serializable]
public class SerializableDictionary<TKey, TValue>
{
    [SerializeField] List<TKey> keys = new List<TKey>();
    [SerializeField] List<TValue> values = new List<TValue>();

    Dictionary<TKey, TValue> m_dict;

    Dictionary<TKey, TValue> Dict
    {
        get
        {
            if (m_dict == null)
            {
                // A key listed twice keeps its last value.
                m_dict = new Dictionary<TKey, TValue>();
                for (int i = 0; i < keys.Count; i++)
                {
                    m_dict[keys[i]] = values[i];
                }
            }
            return m_dict;
        }
    }

    public TValue this[TKey _key] => Dict[_key];

    public Dictionary<TKey, TValue>.KeyCollection Keys => Dict.Keys;

    public TValue GetValueOrDefault(TKey _key, TValue _defaultValue)
    {
        return Dict.TryGetValue(_key, out TValue value) ? value : _defaultValue;
    }
}
