/// <summary>
/// No value is named in code; configs store the numbers.
/// </summary>
public enum PaganAbilitySpecialFlag
{
}
