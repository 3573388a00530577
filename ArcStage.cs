/// <summary>
/// Values follow the arc from Main through Resolve to End and are saved, so keep them as they are.
/// </summary>
public enum ArcStage
{
    Main = 0,
    Daily = 1,
    Waiting = 2,
    Hook = 3,
    Grow = 4,
    Twist = 5,
    Break = 6,
    Resolve = 7,
    End = 8
}
