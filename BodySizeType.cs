using System;

/// <summary>
/// All is -1, so every bit is set. A selector passes a unit whose size bit it holds.
/// </summary>
[Flags]
public enum BodySizeType
{
    None = 0,
    Small = 1,
    Middle = 2,
    Big = 4,
    All = -1
}
