using System;

/// <summary>
/// All is -1, so every bit is set. A selector passes a unit whose habit bit it holds.
/// </summary>
[Flags]
public enum FoodHabitType
{
    None = 0,
    Omnivorous = 1,
    All = -1
}
