/// <summary>
/// Request kinds coded in thousand blocks: units in 1000s, societies in 2000s, then 3001 and 4001.
/// </summary>
public enum RequestType
{
    None,
    Unit_Count = 1001,
    Faith_Unit_Count = 1002,
    Society_Count = 2001,
    Faith_Society_Count = 2002,
    NotFaith_Society_Count = 2003,
    PaganAbilityCounter = 3001,
    Grid_Count = 4001
}
