/// <summary>
/// Values follow the timing switch in DiaryArcListener.
/// </summary>
public enum ArcTriggerTimingType
{
    /// <summary>
    /// None of these names has an explicit number, so each one's number is its position counting
    /// from 0. Lock_OnPositiveSocial is 0 and OnBeBeastAttack is 24, and inserting a name renumbers
    /// every name after it.
    /// </summary>
    Lock_OnPositiveSocial,
    Lock_OnGodAbilityEffect,
    Lock_OnChildBorn,
    Lock_OnJoinSociety,
    Lock_OnServingAsOccupation,
    OnPositiveSocialWithTarget,
    OnNegativeSocialWithTarget,
    Lock_OnMarryOther,
    OnMarryTarget,
    Lock_OnTargetMarryOther,
    OnTargetDead,
    OnPray,
    OnTargetGodAbilityEffect,
    OnFamilyUnitDead,
    OnHurt,
    OnTargetHurt,
    OnTargetServingAsOccupation,
    OnServingAsOccupation,
    OnLeaveSociety,
    OnUpgradeOccupation,
    OnSocial,
    OnBeSocial,
    OnChildBorn,
    OnJoinSociety,
    OnBeBeastAttack
}
