/// <summary>
/// Society count kinds: One at zero, then two codes in the 1000 block.
/// </summary>
public enum SocietyCountType
{
    One,
    OccupyGridCount = 1001,
    CityLevel = 1002
}
