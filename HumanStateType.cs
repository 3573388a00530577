/// <summary>
/// None is zero and means no state yet. Values are saved, so new states go after Social.
/// </summary>
public enum HumanStateType
{
    None = 0,
    Rest = 1,
    Work = 2,
    Entertainment = 3,
    Social = 4
}
