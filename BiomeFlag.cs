using System;

/// <summary>
/// Each biome is one bit, set by the biome configs; a grid holds every bit that covers half of
/// it. Values are saved.
/// </summary>
[Flags]
public enum BiomeFlag
{
    None = 0
}
