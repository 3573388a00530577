/// <summary>
/// Waiting is zero, so a new request waits until the search ends. Values are saved.
/// </summary>
public enum PathResultType
{
    Waiting = 0,
    Success = 1,
    Failed = 2
}
