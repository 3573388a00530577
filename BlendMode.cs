/// <summary>
/// Values follow the blend switch in MaterialHelper.
/// </summary>
public enum BlendMode
{
    Alpha,
    Premultiply,
    Additive,
    Multiply
}
