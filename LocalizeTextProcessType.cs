/// <summary>
/// Numbering starts at 1, so a text with no process is left as it is.
/// </summary>
public enum LocalizeTextProcessType
{
    NumberColor = 1,
    NameStyle
}
