/*
 * Holds a pagan count, the map sizes it applies to, and a faith coin modifier.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_PaganCount")]
public class Config_NodeSetting_PaganCount : ScriptableObject
{
    public int paganCount;
    public List<Config_NodeSetting_MapSize> mapSizes;
    public ValueModifier faithCoinModifier;
}
