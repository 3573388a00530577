/// <summary>
/// Values follow a buff's life, from Setup to Remove.
/// </summary>
public enum BuffTriggerType
{
    Setup,
    UnitTriggerTiming_Self,
    UnitTriggerTiming_Target,
    GlobalTriggerTiming,
    OnLayerMax,
    EveryLayerDone,
    NaturalRemove,
    Remove
}
