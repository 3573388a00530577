/*
 * Converts a probability entry into a value for a unit: Certain gives 1, Prob returns its first
 * parameter unchanged, and other types throw.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class UnitProb
{
    public Entry<UnitProbType> countEntry;

    public float GetProb(UnitBase _unit)
    {
        switch (countEntry.Type)
        {
            case UnitProbType.Certain:
                return 1;
            case UnitProbType.Prob:
                return countEntry.parameters[0].floatValue;
            default:
                throw new NotImplementedException();
        }
    }
}
