/// <summary>
/// None is zero; SpriteSheet resets its default to None to force a reload.
/// </summary>
public enum AnimName
{
    None,
    Idle,
    Walk,
    Dying,
    Attack,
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
