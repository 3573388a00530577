/// <summary>
/// Values follow the directions in UI_Detail: Up, Down, Left, Right.
/// </summary>
public enum DetailDirection
{
    Up,
    Down,
    Left,
    Right
}
