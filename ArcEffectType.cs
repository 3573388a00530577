/// <summary>
/// Values follow the effect switch in AbilityControl.
/// </summary>
public enum ArcEffectType
{
    OnceEffectToUnit,
    OnceEffectToTargetUnit,
    ModifyIntimcy,
    TargetModifyIntimcy,
    SocialBehavior,
    GiveUpOccupation
}
