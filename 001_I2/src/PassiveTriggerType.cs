/// <summary>
/// Values follow the trigger switch in PassiveAbilityHandler; the mod editor lists them in
/// declaration order.
/// </summary>
public enum PassiveTriggerType
{
    Setup,
    Setup_UnitCollection,
    Setup_SocietyCollection,
    GlobalTriggerTiming,
    GlobalTriggerTiming_UnitCollection,
    GlobalTriggerTiming_SocietyCollection,
    GlobalTriggerTiming_SocietyUnitCollection,
    GlobalTriggerTiming_SocietyGridUnitCollection,
    GlobalTriggerTiming_GridCellCollection,
    GlobalTriggerTiming_TriggerUnitTarget,
    UnitTriggerTiming,
    UnitTriggerTiming_UnitCollection,
    UnitTriggerTiming_SocietyCollection,
    UnitTriggerTiming_TriggerUnitSelf,
    UnitTriggerTiming_TriggerUnitTarget
}
