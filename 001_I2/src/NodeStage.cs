/// <summary>
/// Hide is not zero: a node starts Hide by its field initializer. Values are saved with the
/// samsara data.
/// </summary>
public enum NodeStage
{
    Lock = 0,
    Hide = 1,
    Explore = 2,
    Idle = 3,
    Challenge = 4,
    Complete = 5,
    FullComplete = 6
}
