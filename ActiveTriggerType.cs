/// <summary>
/// None is zero and marks a passive ability.
/// </summary>
public enum ActiveTriggerType
{
    None,
    NoTarget,
    RangeUnit,
    SpecifyUnit,
    RangeCell,
    OneCell,
    SpecifySociety
}
