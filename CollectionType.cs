/// <summary>
/// All is zero, so an unset collection takes every item. The mod editor lists values in
/// declaration order.
/// </summary>
public enum CollectionType
{
    All,
    RandomCount,
    Ratio,
    RatioWithMaxCount,
    RandomBlackboard,
    PaganAbilityCounter
}
