/// <summary>
/// None is zero and marks features outside any group; each other value is one group.
/// </summary>
public enum FeatureFlag
{
    None,
    SpiritualRoot,
    CultivationConstitution,
    TaoistState
}
