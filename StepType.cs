/*
 * Eight step kinds numbered 1 to 8; no member equals zero, the default value.
 */
using UnityEngine;

public enum StepType
{
    AddTile = 1,
    MixAllTile = 2,
    OutlineTile = 3,
    BlurAllTile = 4,
    CalculateNearWater = 5,
    ThreePerlin = 6,
    Split = 7,
    OutlineModify = 8
}
