/// <summary>
/// None is zero, meaning no war task is assigned; Idle is another name for it.
/// </summary>
public enum WarTask
{
    None,
    WarAttack,
    WarDefense,
    Idle = None
}
