/*
 * Altitude frequency option; Order equals frequency, which defaults to 1.
 */
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(menuName = "Config/NodeSetting_Frequency_Altitude")]
public class Config_NodeSetting_Frequency_Altitude : Config_Detail
{
    public float Order => frequency;
    public float frequency = 1;
}
