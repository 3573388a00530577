/// <summary>
/// Values follow the description switch in Config_GodAbility.
/// </summary>
public enum DesSpellType
{
    UseDes,
    UseOther
}
