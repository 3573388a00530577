/*
 * Two identical shapes, each holding a final and a basic float, a child modifier, a strength
 * modifier and a list of further modifiers, each paired with localized log text.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageStruct
{
    public float finial;
    public float basic;
    public ValueModifier childModifier;
    public ValueModifier strengthModifier;
    public List<(ValueModifier modifier, LocalizeText logText)> others;
}
public class ArmorStruct
{
    public float finial;
    public float basic;
    public ValueModifier childModifier;
    public ValueModifier strengthModifier;
    public List<(ValueModifier modifier, LocalizeText logText)> others;
}
