/// <summary>
/// Values follow the condition switch in DiaryArcListener.
/// </summary>
public enum ArcConditionType
{
    UnitChecker,
    TargetUnitChecker,
    IntimacyCompare,
    Lock_IntimacyRival,
    SelfParentIntimacyCompare,
    TargetParentIntimacyCompare,
    BuffLevel,
    TargetBuffLevel,
    SocietyFoodPriceCompare,
    Lock_WithSociety,
    TargetSocietyDead,
    DifferentOccupation,
    WithoutSpecialRelationship
}
