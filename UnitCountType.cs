/// <summary>
/// Unit count kinds with explicit values out of order: Multiply is 11, FamilyUnitCount 8,
/// FriendIntimacyCount 101, and 1 is unassigned.
/// </summary>
public enum UnitCountType
{
    One,
    Multiply = 11,
    BuffLevel = 2,
    AttributeValue = 3,
    FaithDevotionLevel = 4,
    FamilyFeatureCount = 5,
    FamilyUnitCount = 8,
    BuildingEmployCount = 6,
    TotalDebuffLevel = 7,
    OlympionFaithDevotionLevel = 9,
    PaganismFaithDevotionLevel = 10,
    PaganismAbilityCounter = 12,
    FriendIntimacyCount = 101
}
