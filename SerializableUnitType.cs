/// <summary>
/// Numbering starts at 1, so unset unit data matches no type.
/// </summary>
public enum SerializableUnitType
{
    Building = 1
}
