/// <summary>
/// Ranking tags numbered upward from None at zero; RankingType below lists seven kinds from None to
/// Unit.
/// </summary>
public enum RankingTag
{
    None,
    FightPower,
    AttackPower,
    DefentPower,
    Strength,
    Charm,
    Wisdom,
    TotalFightPower,
    PerFightPower,
    Population,
    /// <summary>
    /// Pinned at 12, so 10 and 11 stay unassigned and the members after it run 13 to 20.
    /// </summary>
    PerLifetime = 12,
    FamilyWealth,
    Lifetime,
    FamilyPerWealth,
    TechValue,
    PriceIndex,
    SocietyWealth,
    SocietyPerWealth,
    FamilyPopulation
}
public enum RankingType
{
    None,
    Human,
    Beast,
    Derivant,
    Society,
    Family,
    Unit
}
