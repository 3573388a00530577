/// <summary>
/// Trigger effect kinds; None is zero and the five once-effects follow as 1 to 5.
/// </summary>
public enum TriggerEffectType
{
    None = 0,
    OnceEffectToUnit,
    OnceEffectToCell,
    OnceEffectToGlobal,
    OnceEffectToSociety,
    OnceEffectFromAbility
}
