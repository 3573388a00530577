/// <summary>
/// Land is the one surround type named in code.
/// </summary>
public enum BuildingSurroundType
{
    Land
}
