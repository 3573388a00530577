/// <summary>
/// Values follow a task from WaitStart to its end and are saved, so keep them as they are.
/// </summary>
public enum GodTaskStage
{
    WaitStart = 0,
    Running = 1,
    Reached = 2,
    Completed = 3,
    Fail = 4
}
