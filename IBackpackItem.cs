/// <summary>
/// An item shown in the backpack: DetailViewData gives its icon and level, DetailConfig its
/// detail texts.
/// </summary>
public interface IBackpackItem
{
    Config_Detail DetailConfig { get; }
    IDetailViewData DetailViewData { get; }
}
