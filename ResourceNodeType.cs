/// <summary>
/// Values run from zero in declaration order, so inserting a member renumbers later ones.
/// </summary>
public enum ResourceNodeType
{
    Plant,
    Mountain,
    Mineral,
    Fish,
    /// <summary>
    /// Another name for Plant: herbs, shrubs and trees.
    /// </summary>
    Forest = Plant
}
