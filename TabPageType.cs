/// <summary>
/// Tab page bits, one power of two each, so several pages can combine into one mask; None is zero.
/// </summary>
public enum TabPageType
{
    None = 0,
    Status = 1,
    Human = 2,
    Building = 4,
    UnitRelationship = 8,
    Family = 16,
    Diary = 32,
    SocietyBasic = 64,
    SocietyOccupation = 128,
    SocietyBuilding = 256,
    Beast = 512,
    Container = 1024,
    SocietyResources = 2048,
    Work = 4096,
    ResourceNode = 8192,
    Merchants = 16384,
    Army = 32768,
    Gathering = 65536,
    Derivant = 131072,
    Ritual = 262144,
    Log = 524288,
    SocietyRelationship = 1048576,
    /// <summary>
    /// Ship is bit 21, 2097152, the highest bit defined here.
    /// </summary>
    Ship = 2097152
}
