/*
 * Fertility band; Order is the band's midpoint, so (2, 6) sorts at 4.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_Amplitude_Fertility")]
public class Config_NodeSetting_Amplitude_Fertility : Config_Detail
{
    public Vector2 fertilityRange;

    public float Order => (fertilityRange.x + fertilityRange.y) / 2;
}
