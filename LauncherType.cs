/// <summary>
/// Values follow the launch switch in Launcher.
/// </summary>
public enum LauncherType
{
    // Only builds Game: the boot scene's launcher, which the switch passes by.
    Normal,
    Samsara,
    Mod
}
