/// <summary>
/// Values are saved with each pending action, so new types go after AddForce.
/// </summary>
public enum InvokeActionType
{
    Attack = 0,
    UnlockBusyKey = 1,
    UnlockStopMovementKey = 2,
    BuildBuilding = 3,
    BuildPoint = 4,
    View = 5,
    ExecutePersonalBehavior = 6,
    ActiveAbilityEffect = 7,
    GetResources = 8,
    NaturalDisasterEffect = 9,
    SimulateAbilityEffect = 10,
    ArtifactEffect = 11,
    GodAbilityEffect = 12,
    PaganAbilityEffect = 13,
    PaganEventEffect = 14,
    SkillFX = 15,
    SkillEffect = 16,
    RitualEffect = 17,
    TryBreakthrough = 18,
    AddForce = 19
}
