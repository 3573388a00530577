/// <summary>
/// Two ritual call kinds, Range at zero and Society at one.
/// </summary>
public enum RitualCallType
{
    Range,
    Society
}
