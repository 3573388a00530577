/// <summary>
/// Two ritual count kinds: One at zero and RitualCount at one.
/// </summary>
public enum RitualCount
{
    One,
    RitualCount
}
