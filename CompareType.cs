/// <summary>
/// Numbering starts at 1, so an unset compare type matches no case and fails every check.
/// </summary>
public enum CompareType
{
    GEqual = 1,
    LEqual,
    Equal
}
