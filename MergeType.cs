/// <summary>
/// NotMerge is zero and is also the fallback for a merge with nothing to merge into.
/// </summary>
public enum MergeType
{
    NotMerge,
    Upgrade,
    UpgradeAndReset
}
