/// <summary>
/// Trigger timings start at 1001, with EveryBecome and EveryRecruitUnit following as 1002 and 1003.
/// </summary>
public enum SocietyTriggerTimingType
{
    None,
    EveryDead = 1001,
    EveryBecome,
    EveryRecruitUnit
}
