/// <summary>
/// Skill trigger targets; RangeUnits is pinned at 3, the same as its implicit position.
/// </summary>
public enum SkillTriggerType
{
    None,
    Self,
    RangeRandomUnit,
    RangeUnits = 3
}
