/// <summary>
/// Values follow a life from the head band through the middle to the tail band.
/// </summary>
public enum RangeType
{
    Head,
    RemainWeight,
    Tail
}
