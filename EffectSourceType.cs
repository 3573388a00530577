using System;

/// <summary>
/// Bits combine, so a trigger can listen to several sources at once.
/// </summary>
[Flags]
public enum EffectSourceType
{
    None = 0,
    GodAbility = 1
}
