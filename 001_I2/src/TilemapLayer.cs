using UnityEngine;

/// <summary>
/// Ground is zero and is the default layer.
/// </summary>
public enum TilemapLayer
{
    Ground,
    Water,
    HighMountain
}
