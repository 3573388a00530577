/// <summary>
/// Values follow a life: Minor, then Single, Married and LoseSpouse.
/// </summary>
public enum MarriageType
{
    Minor,
    Single,
    Married,
    LoseSpouse
}
