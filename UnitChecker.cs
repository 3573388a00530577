/*
 * Unit requirements: attribute request groups, a biome flag and a unit selector created by
 * default.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class UnitChecker
{
    [UnityEngine.Header("要求")]
    public List<AttributeRequestGroup> attributeRequestGroups;
    public BiomeFlag biomeFlag;
    public UnitSelector unitSelector = new UnitSelector();
}
