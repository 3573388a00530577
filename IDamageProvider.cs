/// <summary>
/// Whatever deals damage: a unit, buff, feature or natural disaster. A provider that is not
/// alive deals none.
/// </summary>
public interface IDamageProvider
{
    LifeStatus LifeStatus { get; }
    LocalizeText DisplayName { get; }
    void OnDamage(IDamageReceiver _receiver, int _damage);
    void OnKill(IDamageReceiver _receiver);
}
