/*
 * Conditions on a unit: attribute request groups and a biome flag.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnitCondition
{
    public List<AttributeRequestGroup> attributeRequestGroups;
    public BiomeFlag biomeFlag;
}
