/*
 * Extension methods that update dictionary entries in place and insert a key on first use instead
 * of throwing. Several drop a key when its entry empties: the unbounded int Modify at a zero sum,
 * MoveToZero at zero, and RemoveItem when the list or set is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DictionaryExtend
{
    public static void Set<T1, T2>(this Dictionary<T1, T2> _dict, T1 _key, T2 _value)
    {
        if (!_dict.ContainsKey(_key))
            _dict.Add(_key, _value);
        else
            _dict[_key] = _value;
    }

    /// <summary>
    /// A call with only key and value binds here rather than to the bounded overload, which would
    /// need its defaults filled in. For example, adding 3 then -3 removes the key, but a new key
    /// given 0 is still stored.
    /// </summary>
    public static void Modify<T1>(this Dictionary<T1, int> _dict, T1 _key, int _value)
    {
        if (_dict.ContainsKey(_key))
        {
            _dict[_key] += _value;
            if (_dict[_key] == 0) _dict.Remove(_key);
        }
        else
        {
            _dict.Add(_key, _value);
        }
    }
    
    public static void Modify<T1>(this Dictionary<T1, float> _dict, T1 _key, float _value, float _minValue = float.MinValue, float _maxValue = float.MaxValue)
    {
        if (_dict.ContainsKey(_key))
        {
            // Both the sum and a new key's first value are clamped; with bounds 0..10 and 8
            // stored, adding 5 stores 10.
            _dict[_key] = Mathf.Clamp(_dict[_key] + _value, _minValue, _maxValue);
        }
        else
        {
            _dict.Add(_key, Mathf.Clamp(_value, _minValue, _maxValue));
        }
    }
    
    public static void Modify<T1>(this Dictionary<T1, int> _dict, T1 _key, int _value, int _minValue = int.MinValue, int _maxValue = int.MaxValue)
    {
        if (_dict.ContainsKey(_key))
        {
            // Unlike the unbounded overload, a zero result stays in the dictionary.
            _dict[_key] = Mathf.Clamp(_dict[_key] + _value, _minValue, _maxValue);
        }
        else
        {
            _dict.Add(_key, Mathf.Clamp(_value, _minValue, _maxValue));
        }
    }
    
    public static void Modify<T1>(this Dictionary<T1, sbyte> _dict, T1 _key, sbyte _value)
    {
        if (_dict.ContainsKey(_key))
        {
            // The sbyte operands add as int, and the cast wraps back into -128..127, so 100 + 100
            // stores -56.
            _dict[_key] = (sbyte)(_dict[_key] + _value);
        }
        else
        {
            _dict.Add(_key, _value);
        }
    }

    public static void MoveToZero<T1>(this Dictionary<T1, float> _dict, T1 _key, float _modifyValue)
    {
        if (_dict.TryGetValue(_key, out var value))
        {
            // MoveTowards steps at most _modifyValue toward 0 without passing it: 2.5 with 1 gives
            // 1.5, and 0.4 gives 0, which removes the key.
            var newValue = Mathf.MoveTowards(value, 0, _modifyValue);
            if (newValue == 0)
            {
                _dict.Remove(_key);
                return;
            }

            _dict[_key] = newValue;
        }
    }

    public static void AddItem<T1, T2>(this Dictionary<T1, List<T2>> _dict, T1 _key, T2 _value)
    {
        if (_dict.ContainsKey(_key))
        {
            _dict[_key].Add(_value);
        }
        else
        {
            _dict.Add(_key, new List<T2> { _value });
        }
    }

    public static void RemoveItem<T1, T2>(this Dictionary<T1, List<T2>> _dict, T1 _key, T2 _value)
    {
        if (_dict.ContainsKey(_key))
        {
            // List.Remove drops only the first match; once the list empties the key goes, and a
            // later AddItem starts a fresh list.
            _dict[_key].Remove(_value);
            if (_dict[_key].Count == 0)
            {
                _dict.Remove(_key);
            }
        }
    }

    public static void AddItem<T1, T2>(this Dictionary<T1, HashSet<T2>> _dict, T1 _key, T2 _value)
    {
        if (_dict.ContainsKey(_key))
        {
            _dict[_key].Add(_value);
        }
        else
        {
            _dict.Add(_key, new HashSet<T2> { _value });
        }
    }

    public static void RemoveItem<T1, T2>(this Dictionary<T1, HashSet<T2>> _dict, T1 _key, T2 _value)
    {
        if (_dict.ContainsKey(_key))
        {
            _dict[_key].Remove(_value);
            if (_dict[_key].Count == 0)
            {
                _dict.Remove(_key);
            }
        }
    }
    
    public static T2 GetValueOrCreate<T1, T2>(this Dictionary<T1, T2> _dict, T1 _key) where T2 : new()
    {
        if (_dict.TryGetValue(_key, out var value)) return value;
        // The new value is stored before it is returned, so changes to a reference-type result
        // stay in the dictionary; a struct result is a copy.
        var newValue = new T2();
        _dict.Add(_key, newValue);
        return newValue;
    }
}
