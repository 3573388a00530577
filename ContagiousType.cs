/// <summary>
/// Numbering starts at 1, so a buff that is not contagious matches no case.
/// </summary>
public enum ContagiousType
{
    Disease = 1,
    Burn
}
