/// <summary>
/// Values are the option indexes of the settings dropdown (Greece 0, Chinese 1) and are saved
/// with the settings.
/// </summary>
public enum NameStyle
{
    Greece = 0,
    Chinese = 1
}
