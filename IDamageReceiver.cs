using UnityEngine;

/// <summary>
/// Whatever takes damage. DamageControl divides the damage by GetArmor, applies it with OnHurt
/// and calls Dying once Hp reaches zero.
/// </summary>
public interface IDamageReceiver
{
    LifeStatus LifeStatus { get; }
    int Hp { get; }
    float GetArmor();
    void OnHurt(IDamageProvider _damageProvider, int _damage, DamageSourceType _damageSourceType, bool _withoutFX);
    void AddForce(Vector2 _force);
    void Dying(DamageSourceType _damageSourceType, bool _withoutView);
}
