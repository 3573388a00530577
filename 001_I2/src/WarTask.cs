/// <summary>
/// None is zero, meaning no war task is assigned.
/// </summary>
public enum WarTask
{
    None,
    WarAttack,
    WarDefense
}
