using System;

/// <summary>
/// Bits combine: a grid sets one bit of each Is and IsNot pair, and a checker needs all of its
/// bits.
/// </summary>
[Flags]
public enum GridFlag
{
    None = 0,
    IsSociety = 1,
    IsOlympionSociety = 2,
    IsPaganSociety = 4,
    HaveFaithSociety = 8,
    IsNotSociety = 0x10,
    MostCenter = 0x20,
    IsSocietyPlanningArea = 0x40,
    IsNotSocietyPlanningArea = 0x80
}
