/// <summary>
/// Values follow the trigger switch in Feature.
/// </summary>
public enum FeatureTriggerType
{
    UnitTriggerTiming_Self,
    UnitTriggerTiming_Target,
    GlobalTriggerTiming
}
