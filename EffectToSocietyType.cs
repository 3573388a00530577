/// <summary>
/// Values follow the effect switch in AbilityControl.EffectToSociety.
/// </summary>
public enum EffectToSocietyType
{
    /// <summary>
    /// Each name's number is its position counting from 0, from BuildingOccupationModify at 0 to
    /// SpecifyBuildingCraftSpeedModify at 26. Adding a name anywhere but the end shifts the numbers
    /// of the names after it, so any stored number would then point at a different effect.
    /// </summary>
    BuildingOccupationModify,
    BuildingCraftSpeedModify,
    BuildingDensityModify,
    UnlockBuilding,
    SoldierCount,
    BuildingAreaBuildFlagsRemove,
    UnlockOccupation,
    UnlockGathering,
    UnlockRecipe,
    UnlockBuildingCollectFaithPoint,
    AllGodPowerHealSpeedModify,
    AllGodAbilityRangeModify,
    TechResearchAroundSpeedModify,
    TechResearchSpeedModify,
    GetFaithPointModify,
    BuildingCountModify,
    BuildingEmployCountModify,
    OccupationCountModify,
    HoldGatheringIntervalModify,
    HoldGatheringEffectRangeModify,
    MultiplyCouple,
    Homosex,
    PresetBuildingCountModify,
    ResourceNodeGrowSpeedModify,
    ResourceNodeDensityModify,
    BuildingResourceCostModify,
    SpecifyBuildingCraftSpeedModify
}
