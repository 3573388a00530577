/// <summary>
/// Values follow the trigger switch in NaturalDisaster, setup timings first.
/// </summary>
public enum NaturalDisasterTriggerType
{
    Setup,
    Setup_UnitCollection,
    Setup_CellCollection,
    PassKeyDuration,
    PassKeyDuration_UnitCollection,
    PassKeyDuration_CellCollection,
    KillUnit_Cell
}
