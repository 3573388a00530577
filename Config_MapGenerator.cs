/*
 * Asset holding two inspector-edited lists, processes and mixRules, for map generation.
 */
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu(menuName = "Config/MapGenerator")]
public class Config_MapGenerator : ScriptableObject
{
    public List<MapGenerateProcess> processes;
    public List<MapGenerateRule> mixRules;
}
