/// <summary>
/// Society state kinds; the two holding states sit at 1001 and 1002.
/// </summary>
public enum SocietyStateType
{
    None,
    Hold_Society = 1001,
    Hold_SocietyUnit = 1002
}
