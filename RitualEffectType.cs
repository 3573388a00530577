/// <summary>
/// Ritual effect kinds with None at zero, then NaturalDisaster and Effect.
/// </summary>
public enum RitualEffectType
{
    None,
    NaturalDisaster,
    Effect
}
