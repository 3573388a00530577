/*
 * Groups the altitude, fertility and temperature band options that one environment setting offers,
 * together with a faith coin modifier.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_Environment")]
public class Config_NodeSetting_Environment : Config_Detail
{
    public List<Config_NodeSetting_Amplitude_Altitude> altitudes;
    public List<Config_NodeSetting_Amplitude_Fertility> fertilities;
    public List<Config_NodeSetting_Amplitude_Temperature> temperatures;
    public ValueModifier faithCoinModifier;
}
