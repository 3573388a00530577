/// <summary>
/// Values follow the state switch in PassiveAbilityHandler.
/// </summary>
public enum PassiveStateType
{
    NoSelector,
    UnitSelector,
    SocietySelector
}
