/*
 * Second set of unit bit flags, eight single bits from 1 to 0x80 that combine in masks.
 */
using System;

[Flags]
public enum UnitFlag_2
{
    None = 0,
    SpiritualRootAwakened = 1,
    SpiritualRootUnawakened = 2,
    IsSocietyOlympionFaith = 4,
    IsSocietyPaganismFaith = 8,
    IsSocietyNotPaganismFaith = 0x10,
    IsSocietyNotOlympionFaith = 0x20,
    CanCultivation = 0x40,
    HaveRecipe = 0x80
}
