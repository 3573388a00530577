/// <summary>
/// Values follow the state switch in Buff.
/// </summary>
public enum BuffStateType
{
    Hold_Unit,
    Hold_Global
}
