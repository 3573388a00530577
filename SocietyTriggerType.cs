/// <summary>
/// Society trigger kinds; the unit timing trigger is pinned at 3, leaving 2 unassigned.
/// </summary>
public enum SocietyTriggerType
{
    None,
    Setup,
    UnitTriggerTiming_TriggerUnitSelf = 3
}
