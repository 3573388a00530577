using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// A modifier applied to a base value as (value + addition) * (1 + ratioAddition) * multiply.
/// Adding two modifiers sums the additions and ratios and multiplies the multipliers, so an empty
/// modifier (0, 0, 1) changes nothing.
/// </summary>
[Serializable, ProtoContract]
public class ValueModifier
{
    [ProtoMember(1)]
    public float addition;
    [ProtoMember(2)]
    public float ratioAddition;
    // Always written: a multiply of 0 left out of the save would load back as 1.
    [ProtoMember(3, IsRequired = true)]
    public float multiply = 1;

    public float Modify(float _value)
    {
        return (_value + addition) * (1 + ratioAddition) * multiply;
    }

    public int Modify(int _value)
    {
        return Mathf.RoundToInt(Modify((float)_value));
    }

    /// <summary>
    /// Both ends of the range are modified.
    /// </summary>
    public Vector2Int Modify(Vector2Int _value)
    {
        return new Vector2Int(Modify(_value.x), Modify(_value.y));
    }

    public static ValueModifier Lerp(ValueModifier _a, ValueModifier _b, float _t)
    {
        return new ValueModifier()
        {
            addition = Mathf.Lerp(_a.addition, _b.addition, _t),
            ratioAddition = Mathf.Lerp(_a.ratioAddition, _b.ratioAddition, _t),
            multiply = Mathf.Lerp(_a.multiply, _b.multiply, _t),
        };
    }

    public static ValueModifier operator +(ValueModifier _a, ValueModifier _b)
    {
        // A missing modifier (a lookup that found none) counts as the empty one.
        _a ??= new ValueModifier();
        _b ??= new ValueModifier();
        return new ValueModifier()
        {
            addition = _a.addition + _b.addition,
            ratioAddition = _a.ratioAddition + _b.ratioAddition,
            multiply = _a.multiply * _b.multiply,
        };
    }

    /// <summary>
    /// The modifier that undoes this one when added: m + (-m) is empty.
    /// </summary>
    public static ValueModifier operator -(ValueModifier _a)
    {
        return _a * -1;
    }

    public static ValueModifier operator -(ValueModifier _a, ValueModifier _b)
    {
        return _a + -_b;
    }

    /// <summary>
    /// The modifier added _times times; a negative count removes it again, e.g. m * 2 == m + m.
    /// </summary>
    public static ValueModifier operator *(ValueModifier _a, float _times)
    {
        return new ValueModifier()
        {
            addition = _a.addition * _times,
            ratioAddition = _a.ratioAddition * _times,
            multiply = Mathf.Pow(_a.multiply, _times),
        };
    }

    public static ValueModifier operator *(float _times, ValueModifier _a)
    {
        return _a * _times;
    }
}
