using UnityEngine;

/// <summary>
/// Ground is zero and is the default layer; Floor is another name for it.
/// </summary>
public enum TilemapLayer
{
    Ground,
    Floor = Ground,
    Water,
    HighMountain
}
