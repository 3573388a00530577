/// <summary>
/// None is zero, a free cell.
/// </summary>
public enum OccupyType
{
    None,
    Building_Inside_Obstacle,
    Building_Inside_Transparent,
    Building_Outside_Side,
    Building_Outside_Bottom,
    Building_Outside_Top,
    Ritual_Inside_Obstacle,
    Ritual_Inside_Transparent,
    Ritual_Outside,
    ResourceNode_Inside_Obstacle,
    Rock,
    Tree,
    Constructing_Outside,
    Building
}
