/// <summary>
/// Land equals Ground_Hard: Map asks MapPoint.IsBlock for Ground_Hard, and IsBlock tests Land for
/// the ground layer.
/// </summary>
public enum AstarGraphName
{
    Ground_Hard,
    Water_Hard,
    Land = Ground_Hard
}
