/*
 * Requirements a society must meet: a selector, unit-count and grid-count requests each compared
 * to a value, and required tech nodes. The lists start empty rather than null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SocietyChecker
{
    public SocietySelector societySelector;
    [UnityEngine.Header("要求")]
    public List<SerializableData<UnitChecker, CompareType, int>> unitRequests = new List<SerializableData<UnitChecker, CompareType, int>>();
    public List<SerializableData<GridChecker, CompareType, int>> gridRequests = new List<SerializableData<GridChecker, CompareType, int>>();
    public List<Config_TechNode> techNodeRequests = new List<Config_TechNode>();
}
