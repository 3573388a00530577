/*
 * Settings for one invasion intensity level: a base duration with an early multiplier, ramp rounds
 * and an offset, minimum and maximum counts of pagan abilities and pagan events, a faith coin
 * modifier, the map sizes it applies to, and groups of starting-human settings.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_InvadeIntensity")]
public class Config_NodeSetting_InvadeIntensity : Config_Detail
{
    public float duration;
    public float durationEarlyMultiplier = 1;
    public int durationRampRounds;
    public float durationOffset;
    
    public int minPaganAbilityCount;
    public int maxPaganAbilityCount;

    public int minPaganEventCount;
    public int maxPaganEventCount;

    public ValueModifier faithCoinModifier; 

    public List<Config_NodeSetting_MapSize> mapSizes;
    
    public List<SerializableData<List<Config_NodeSetting_InitalHuman>>> initalHumanGroups;
}
