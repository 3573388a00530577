/*
 * Temperature band; Order is the band's midpoint, so (2, 6) sorts at 4.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_Amplitude_Temperature")]
public class Config_NodeSetting_Amplitude_Temperature : Config_Detail
{
    public Vector2 temperatureRange;

    public float Order => (temperatureRange.x + temperatureRange.y) / 2;
}
