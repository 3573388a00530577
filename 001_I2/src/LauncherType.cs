/// <summary>
/// Values follow the launch switch in Launcher.
/// </summary>
public enum LauncherType
{
    Samsara,
    Mod
}
