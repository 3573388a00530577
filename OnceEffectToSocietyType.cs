/// <summary>
/// Values follow the effect switch in AbilityControl.OnceEffectToSociety.
/// </summary>
public enum OnceEffectToSocietyType
{
    MoodFromModify,
    GetResources,
    AddFaithPoint,
    AddTechNodeResearchTime,
    IntimacyToModify,
    MoodToModify,
    TryTrade,
    Invade,
    BeInvade,
    AllUnitEffect
}
