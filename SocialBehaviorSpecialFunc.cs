/// <summary>
/// Special social behavior kinds, None at zero, then Sex, Marry and Attack.
/// </summary>
public enum SocialBehaviorSpecialFunc
{
    None,
    Sex,
    Marry,
    Attack
}
