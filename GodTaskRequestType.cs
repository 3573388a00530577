/// <summary>
/// Values follow the request switch in TaskControl.
/// </summary>
public enum GodTaskRequestType
{
    Unit_Count,
    Unit_Count_InSociety,
    SocietyUnit_Count,
    SocietyUnit_LessCount,
    Society_Count,
    NotTaskSociety_Count,
    LowIntimacySocietyWithTaskSociety_Count,
    MapSize,
    Grid_Count,
    NotGrid_Count,
    NotGridRatio_Count,
    Grid_Ratio
}
