/// <summary>
/// Values follow the effect switch in AbilityControl.OnceEffectToGlobal.
/// </summary>
public enum OnceEffectToGlobalType
{
    GodAbilityCoolDown,
    SpecifyGodAbilityCoolDown,
    HoldGathering,
    ExtraReviveModify,
    ExtraReviveReset,
    GodPowerModify,
    RandomCoolDownAbility,
    RandomUpgradeAbility,
    AllGodPowerHealRatio,
    NaturalDisasterOutbreak,
    CreateNewSociety,
    Migration
}
