/*
 * Unit condition bit flags, one bit per member and listed out of numeric order, so masks can
 * combine conditions; opposing states such as Married and Unmarried use separate bits.
 */
using System;

[Flags]
public enum UnitFlag
{
    None = 0,
    Unmarried = 4,
    Married = 8,
    Pregnancy = 0x10,
    Unpregnancy = 0x20,
    IsHouse = 0x80,
    IsWorkHouse = 0x2000000,
    GrowUp = 0x100,
    IsOlympionFaith = 0x200,
    IsPaganismFaith = 0x400,
    IsNotPaganismFaith = 0x800,
    IsNotOlympionFaith = 0x2000,
    IsVirgin = 0x1000,
    HaveFaith = 0x10000,
    IsPlant = 0x20000,
    IsFemale = 0x40000,
    IsMale = 0x80000,
    IsAlive = 0x100000,
    IsDead = 0x200000,
    IsDying = 0x400000,
    IsSoldier = 0x800000,
    IsPriest = 0x1000000,
    IsCaptain = 0x8000000,
    IsArcher = 2,
    IsCavalry = 0x40,
    IsMerchant = 0x8000,
    IsCommander = 0x10000000,
    IsNotCommander = 0x20000000,
    HaveDebuff = 0x4000000,
    /// <summary>
    /// Every bit from 1 up to this 0x40000000 is taken exactly once, so only the sign bit is left
    /// free for a new flag.
    /// </summary>
    AccidentDead = 0x40000000,
    /// <summary>
    /// NaturalDead holds bit 1, the lowest bit, and IsArcher holds bit 2.
    /// </summary>
    NaturalDead = 1,
    CanBurn = 0x4000
}
