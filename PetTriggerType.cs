/// <summary>
/// UnitTriggerTiming_Self is the one trigger named in code.
/// </summary>
public enum PetTriggerType
{
    UnitTriggerTiming_Self
}
