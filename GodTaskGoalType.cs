/// <summary>
/// Values follow the goal switch in GodTask.
/// </summary>
public enum GodTaskGoalType
{
    Unit_TriggerTimingCount,
    Unit_Count,
    Unit_TriggerTimingCount_InSociety,
    Unit_TriggerTimingCount_InSocietyOrSociety,
    Unit_Count_InSociety,
    Unit_TimeCounter,
    Unit_TimeCounter_InSociety,
    AllUnit_TriggerTimingCount,
    Grid_UnBiomeChangeToBiome,
    Grid_BiomeChangeToUnBiome,
    Society_TriggerTimingCount
}
