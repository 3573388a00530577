/// <summary>
/// Values follow the state switch in Feature.
/// </summary>
public enum FeatureStateType
{
    Hold_EffectToUnit,
    Hold_EffectToGlobal
}
