/// <summary>
/// Values run 0, 1 in declaration order, as the mod editor casts dropdown indexes to them.
/// </summary>
public enum ProbType
{
    Default,
    Blackboard
}
