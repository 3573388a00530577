/// <summary>
/// One is zero; any other value than One or Layer is not counted.
/// </summary>
public enum BuffCount
{
    One,
    Layer
}
