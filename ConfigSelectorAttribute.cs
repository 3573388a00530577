using UnityEngine;

/// <summary>
/// Editor hint: the config field is offered for selection only while the bool member named by
/// memberName equals value (e.g. baseBuilding only when isBaseBuilding is false).
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public class ConfigSelectorAttribute : PropertyAttribute
{
    public readonly string memberName;
    public readonly bool value;

    public ConfigSelectorAttribute(string _memberName, bool _value)
    {
        memberName = _memberName;
        value = _value;
    }
}
