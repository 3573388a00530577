/// <summary>
/// Values follow the trigger switch in PaganEvent.
/// </summary>
public enum PaganEventTriggerType
{
    Setup,
    Setup_UnitCollection,
    Setup_SocietyCollection,
    Setup_SocietyUnitCollection,
    Setup_GridCellCollection
}
