/// <summary>
/// Values follow the work switch in HumanCycleBehavior_Work.
/// </summary>
public enum OccupationBehaviorType
{
    StayInWorkHouse,
    Wander,
    CollectResource,
    BuildBuilding,
    Hunt,
    Craft,
    PerformCraft,
    CraftShip,
    Guard,
    Patrol,
    Treat,
    EmergencyTreat,
    Redemption,
    AnimalTrain,
    Trade,
    Meditation
}
