/// <summary>
/// Supply effect codes grouped in thousand blocks: 1000s modify ratios, speed and proficiency,
/// 2000s option and refresh counts, 3002 activates a god ability, 4000s initial human amounts.
/// </summary>
public enum SupplyEffectType
{
    None,
    /// <summary>
    /// 1002 is not assigned, so the first block jumps from 1001 to 1003.
    /// </summary>
    PaganismFaithPointFailRequestModify = 1001,
    HumanMoveSpeedModify = 1003,
    RarityArtifactRatioModify = 1004,
    RarityAbilityRatioModify = 1005,
    AbilityProficiencyModify = 1006,
    AbilityOptionCountModify = 2001,
    ArtifactOptionCountModify = 2002,
    TaskRefreshCountModify = 2003,
    LevelInitalAbilitySelectTimesModify = 2004,
    AbilitySelectRefreshCountModify = 2005,
    ArtifactSelectRefreshCountModify = 2006,
    ActiveGodAbility = 3002,
    InitalFaithHumanEachFullCompleteNodeModify = 4001,
    InitalHumanEachCompleteNodeModify = 4002,
    InitalHumanModify = 4003,
    InitalFaithHumanModify = 4004
}
