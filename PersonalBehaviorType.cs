/// <summary>
/// Zero is an ordinary behavior; CollectivePray marks group prayer, which is dropped when the
/// unit leaves the world. Values are saved.
/// </summary>
public enum PersonalBehaviorType
{
    CollectivePray = 1
}
