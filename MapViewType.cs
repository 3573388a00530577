/// <summary>
/// None is zero, meaning no map overlay.
/// </summary>
public enum MapViewType
{
    None,
    Society,
    Belief
}
