/*
 * Altitude band; Order is the band's midpoint, so (2, 6) sorts at 4.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_Amplitude_Altitude")]
public class Config_NodeSetting_Amplitude_Altitude : Config_Detail
{
    public Vector2 altitudeRange;

    public float Order => (altitudeRange.x + altitudeRange.y) / 2;
}
