/// <summary>
/// Values follow the target switch in GodTask.
/// </summary>
public enum GodTaskTargetSocietyType
{
    Self,
    RandomOther,
    LowIntimacyWithTaskSociety
}
