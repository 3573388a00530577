using System;

/// <summary>
/// Bits combine; a selector checks each bit it holds.
/// </summary>
[Flags]
public enum CellFlagType
{
    GroundMoveable = 1,
    GroundMoveBlock = 2,
    IsHot = 4,
    IsCold = 8
}
