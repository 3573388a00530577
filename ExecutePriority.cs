/// <summary>
/// Values rise with urgency; handlers are sorted from highest to lowest.
/// </summary>
public enum ExecutePriority
{
    Low,
    Middle,
    High
}
