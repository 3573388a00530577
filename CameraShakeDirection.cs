/// <summary>
/// Values follow the shake switch in CameraShake.
/// </summary>
public enum CameraShakeDirection
{
    Horizontal,
    Vertical,
    Both
}
