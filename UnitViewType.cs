/// <summary>
/// Unit view kinds: None at zero, then Society and Belief.
/// </summary>
public enum UnitViewType
{
    None,
    Society,
    Belief
}
