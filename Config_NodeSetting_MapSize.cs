/*
 * Map size and its generator; Order is x*10+y, so 8×6 sorts at 86.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_MapSize")]
public class Config_NodeSetting_MapSize : Config_Detail
{
    public Vector2Int mapSize;
    public Config_MapGenerator generator;
    public int Order => mapSize.x * 10 + mapSize.y;
}
