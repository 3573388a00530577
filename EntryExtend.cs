/*
 * Extension helpers that run an action on the entries of one type and compare two values by a
 * configured comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;

public static class EntryExtend
{
    public static void EffectAction<T>(this List<Entry<T>> _entries, T _type, Action<Entry<T>> _onAction) where T : Enum
    {
        // A null action makes each call do nothing.
        _entries.Where(a => a.Type.Equals(_type)).ForEach(a =>
        {
            _onAction?.Invoke(a);
        });
    }

    public static void EffectAction<T>(this List<object> _entries, T _type, Action<Entry<T>> _onAction) where T : Enum
    {
        // Items that are not Entry<T> become null through the as cast and are dropped before the
        // type check.
        _entries.Select(a => a as Entry<T>).Where(a => a != null && a.Type.Equals(_type)).ForEach(a =>
        {
            _onAction?.Invoke(a);
        });
    }

    public static bool CompareTo<T>(this T _value1, CompareType _compareType, T _value2) where T : IComparable
    {
        // Only GEqual, LEqual and Equal are handled and any other value yields false; e.g. 5 with
        // GEqual against 3 gives true.
        switch (_compareType)
        {
            case CompareType.GEqual:
                return _value1.CompareTo(_value2) >= 0;
            case CompareType.LEqual:
                return _value1.CompareTo(_value2) <= 0;
            case CompareType.Equal:
                return _value1.CompareTo(_value2) == 0;
            default:
                return false;
        }
    }
}
