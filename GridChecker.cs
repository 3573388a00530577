/*
 * Conditions a map grid must meet: biome and grid flags, required and excluded faith, a center
 * cell rule and unit-count requests.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GridChecker
{
    [UnityEngine.Header("要求")]
    public BiomeFlag biomeFlag;
    public GridFlag gridFlag;
    public Config_Faith faithRequest;
    public Config_Faith notFaithRequest;
    public CellSelector centerCellSelector;
    public List<SerializableData<UnitChecker, CompareType, int>> unitRequests;
}
