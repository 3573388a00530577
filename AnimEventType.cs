/// <summary>
/// Values follow the event switch in AnimalBody.
/// </summary>
public enum AnimEventType
{
    Hited,
    Attack,
    Show,
    Pray,
    Farming,
    Mine,
    Shoot,
    Build,
    QuickBuild,
    AcceptPower,
    AnimalTrain,
    Treat,
    Ceremony,
    Skill
}
