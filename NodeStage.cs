/// <summary>
/// Lock is zero; a new node starts at Hide, set by its field initializer. Values are saved with
/// the samsara data, so keep them as they are.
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
