/// <summary>
/// Values follow the attribute switches in AttributeHandler.
/// </summary>
public enum AttributeType
{
    Age,
    Lifetime,
    Health,
    HealthMax,
    Charm,
    Happiness,
    Strength,
    Wisdom,
    Hungry,
    FamilyMoney,
    FaithDevotion,
    BirthCount
}
