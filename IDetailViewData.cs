using UnityEngine;

/// <summary>
/// What a detail view shows for a config: its level, icon and detail texts, and the data of the
/// next level, or null at the last one.
/// </summary>
public interface IDetailViewData
{
    int Level { get; }
    Sprite Icon { get; }
    Config_Detail DetailConfig { get; }
    IDetailViewData NextLevelDetailViewData { get; }
}
