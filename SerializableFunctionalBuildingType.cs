/// <summary>
/// Numbering starts at 1, so a building with no function is not a temple.
/// </summary>
public enum SerializableFunctionalBuildingType
{
    Temple = 1
}
