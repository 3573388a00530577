/// <summary>
/// Skill request kinds; RangeUnitCount is set explicitly to one after None.
/// </summary>
public enum SkillRequestType
{
    None,
    RangeUnitCount = 1
}
