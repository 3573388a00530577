/// <summary>
/// Values follow the timing switch in GlobalTriggerTimingListener.
/// </summary>
public enum GlobalTriggerTimingType
{
    OnArriveDayHour,
    PaganEventTrigger,
    GodAbilityUse,
    CompleteFaithStage,
    HoldGathering,
    UseAbilityHitOne,
    UseAbilityHitTwo,
    OnArriveDay,
    OnEveryHour,
    OnUnitSpawnByGodAbility,
    OnUnitSpawnByNaturalDisaster,
    OnUnitEffectKeyByGodAbility,
    OnUnitEffectBeforeByGodAbility
}
