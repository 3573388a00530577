/// <summary>
/// Values follow the area switch in MoveBehaviorHandler.
/// </summary>
public enum AreaType
{
    Guard,
    Buildable,
    Occupied
}
