/// <summary>
/// Values follow the effect switch in AbilityControl.OnceEffectToCell.
/// </summary>
public enum OnceEffectToCellType
{
    /// <summary>
    /// Numbered by position from 0, from RangeUnitEffect at 0 to SpawnFX at 24. A name inserted in
    /// the middle renumbers every name that follows it, so new effects belong at the end.
    /// </summary>
    RangeUnitEffect,
    RangeCellEffect,
    RangeRandomCellEffect,
    SpawnHuman,
    SpawnHumanBlackboard,
    SpawnRandomBeast,
    SpawnRandomBeastBlackboard,
    SpawnSpecifyBeasts,
    SpawnSpecifyBeastsBlackboard,
    SpawnSpecifyDerivant,
    DeadUnitsEffect,
    TransportHuman,
    TurnUnitsToDerivant,
    SpawnSpecifyDerivantBlackboard,
    SpawnNaturalDisaster,
    ProbSpawnNaturalDisaster,
    SpawnNaturalDisasterWithDurationRatio,
    SpawnNaturalDisasterBlackboard,
    ModifyAltitude,
    ModifyTemperature,
    ModifyFertility,
    GrowResourceNodes,
    BuildBuilding,
    SpawnRitual,
    SpawnFX
}
