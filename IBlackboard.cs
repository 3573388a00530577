/*
 * Defines a source of named numbers that a modifier can adjust, and fills placeholders in
 * description text with those numbers. Implementers supply the base values and modifiers, and the
 * default methods combine and format them. Serialize and Deserialize store a blackboard only as a
 * type tag plus an id. They look it up again in dictionaries on PlayerControl or
 * NaturalDisasterControl, which must already be filled when loading.
 */
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

public enum BlackboardType
{ 
    None,
    GodAbility,
    NaturalDisaster,
}

public interface IBlackboard
{
    /// <summary>
    /// Returning null for an unknown key makes the .Value call in GetModifiableValue_Float throw
    /// InvalidOperationException.
    /// </summary>
    float? GetInitialValue_Float(string _key);
    ValueModifier GetModifier(string _key);

    public int GetModifiableValue_Int(string _key)
    {
        // Floors rather than rounds: 2.9 gives 2 and -0.5 gives -1.
        return Mathf.FloorToInt(GetModifiableValue_Float(_key));
    }

    public float GetModifiableValue_Float(string _key)
    {
        ValueModifier modifier=GetModifier(_key);
        float initialValue=GetInitialValue_Float(_key).Value;
        if (modifier == null) 
        {
            return initialValue;
        }
        else
        {
            return modifier.Modify(initialValue);
        }
    }

    /// <summary>
    /// _s has the form "key=Kind", and "{key=Kind}" in _des is replaced with the formatted value;
    /// for "rate=Prob" with 0.25 the text gets "25%". A missing '=' or an unknown Kind leaves _des
    /// unchanged.
    /// </summary>
    public string Format(string _s,string _des)
    {
        string[] strs=_s.Split('=');
        if (strs.Length==2)
        {
            string value;
            switch (strs[1])
            {
                case "Int":
                    value = GetModifiableValue_Int(strs[0]).ToString();
                    _des = _des.Replace("{" + _s + "}", value);
                    break;
                case "Float":
                    float floatVal=GetModifiableValue_Float(strs[0]);
                    // Whole numbers print with no decimals, and others are floored to one decimal:
                    // 3.0 gives "3" and 2.76 gives "2.7".
                    value=floatVal % 1 == 0?((int)floatVal).ToString(): (Mathf.Floor(floatVal * 10) / 10).ToString("F1");

                    _des = _des.Replace("{" +_s+"}",value);

                    break;
                case "Prob":
                    value = (GetModifiableValue_Float(strs[0]) * 100).ToString("0") + "%";
                    _des = _des.Replace("{" + _s + "}", value);
                    break;
            }
        }
        return _des;
    }

    public static Data Serialize(IBlackboard _blackboard)
    {
        int id=0;
        BlackboardType type=BlackboardType.None;

        if (_blackboard is GodAbility)
        {
            id = (_blackboard as GodAbility).id;
            type = BlackboardType.GodAbility;
        }
        else if (_blackboard is NaturalDisaster)
        {
            id = (_blackboard as NaturalDisaster).id;
            type = BlackboardType.NaturalDisaster;
        }

        // Any other implementation is saved as None with id 0, which Deserialize turns back into
        // null.
        return new Data() { id=id,type=type};
    }

    public static IBlackboard Deserialize(Data _data)
    {
        switch (_data.type)
        {
            case BlackboardType.GodAbility:
                // GetValueOrDefault returns null for an id that is not in the dictionary.
                return PlayerControl.I.godAbilitiyDict.GetValueOrDefault(_data.id);
            case BlackboardType.NaturalDisaster:
                return NaturalDisasterControl.I.naturalDisasterDict.GetValueOrDefault(_data.id);
        }
        return null;
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int id;
        [ProtoMember(2)]
        public BlackboardType type;
    }
}
