using System;

/// <summary>
/// Bits combine: Accident groups every violent cause, so HasFlag on it tells an accident
/// from a natural death. Values are saved, so keep each bit as it is.
/// </summary>
[Flags]
public enum DamageSourceType
{
    None = 0,
    Natural = 1,
    Hungry = 2,
    Fight = 4,
    GodAbility = 8,
    NaturalDisaster = 0x10,
    Biome = 0x20,
    Buff = 0x40,
    Feature = 0x80,
    Rebound = 0x100,
    Ritual = 0x200,
    Rule = 0x400,
    Accident = Fight | GodAbility | NaturalDisaster | Biome | Buff | Feature | Rebound | Ritual
}
