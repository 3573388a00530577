/*
 * Holds a boolean that is true while at least one string key is set, so several callers can each
 * hold it true on their own; AfterValueChange fires only when the overall value flips.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 多重布尔标记
/// </summary>
public class MultiBool
{
    public static implicit operator bool(MultiBool _b) { return _b.Value; }
    private bool Value { get { return m_list.Count > 0; } }

    private List<string> m_list = new List<string>();

    public Action<bool> AfterValueChange { get; set; }

    public bool Contains(string _key)
    {
        return m_list.Contains(_key);
    }

    public void SetTrue(string _key)
    {
        bool val1 = Value;
        // Setting a key that is already present changes nothing, so each key counts once however
        // often it is set.
        if(!m_list.Contains(_key))
            m_list.Add(_key);
        bool val2 = Value;
        if(val1 != val2)
            AfterValueChange?.Invoke(Value);
    }
    
    public void SetFalse(string _key)
    {
        bool val1 = Value;
        if(m_list.Remove(_key))
        {
            bool val2 = Value;
            if(val1 != val2)
                AfterValueChange?.Invoke(Value);
        }
    }

    public void Clear()
    {
        // Empties every key without invoking AfterValueChange.
        m_list.Clear();
    }
}
