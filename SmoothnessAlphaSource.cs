/// <summary>
/// Two smoothness alpha sources, SpecularAlpha at zero and AlbedoAlpha at one.
/// </summary>
public enum SmoothnessAlphaSource
{
    SpecularAlpha,
    AlbedoAlpha
}
