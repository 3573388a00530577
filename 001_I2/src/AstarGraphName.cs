/// <summary>
/// Land is the ground graph under its map-cell name, so both names block the same cells.
/// </summary>
public enum AstarGraphName
{
    Ground_Hard,
    Water_Hard,
    Land = Ground_Hard
}
