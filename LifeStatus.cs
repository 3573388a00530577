/// <summary>
/// Empty is zero: a unit not yet spawned is in no world, the same as one that left. Values are
/// saved, so new statuses go after Ascend.
/// </summary>
public enum LifeStatus
{
    Empty = 0,
    Alive = 1,
    Dying = 2,
    Dead = 3,
    Ascend = 4
}
