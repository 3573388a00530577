/// <summary>
/// Numbering starts at 1, so a buff with no flag matches neither value.
/// </summary>
public enum BuffFlag
{
    Disease = 1,
    Equipment
}
