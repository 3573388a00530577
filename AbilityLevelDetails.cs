using System;
using UnityEngine;

/// <summary>
/// One row of a level list: the frame object shown for that ability level.
/// </summary>
[Serializable]
public class AbilityLevelDetails
{
    public int level;
    public GameObject levelFrame;
}
