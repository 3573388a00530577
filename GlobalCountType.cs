/// <summary>
/// Values follow the count switch in Count.
/// </summary>
public enum GlobalCountType
{
    BuildingCount,
    HumanCount,
    OlympionCount,
    SocietyCount,
    BeastCount
}
