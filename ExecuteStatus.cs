/// <summary>
/// Fail is zero: a handler that did nothing lets the next one run.
/// </summary>
public enum ExecuteStatus
{
    Fail,
    Running,
    Succuss
}
