/// <summary>
/// None is zero, for changes that come from no ability.
/// </summary>
public enum AttributeModifySourceType
{
    None,
    All,
    GodAbility,
    SocialBehavior
}
