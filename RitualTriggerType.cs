/// <summary>
/// Ritual trigger kinds in blocks: unit trigger timings 1 to 3, End variants 1001 to 1003, Complete
/// variants 2001 and 2002.
/// </summary>
public enum RitualTriggerType
{
    None,
    UnitTriggerTiming_UnitCollection,
    UnitTriggerTiming_Participant,
    UnitTriggerTiming_RangeUnitCollection,
    End = 1001,
    End_UnitCollection = 1002,
    End_Participant = 1003,
    Complete = 2001,
    Complete_Participant = 2002
}
