/// <summary>
/// Values follow the duration switch in Buff.
/// </summary>
public enum DurationType
{
    Duration,
    CustomDuration,
    Loop,
    Temp
}
