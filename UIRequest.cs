/// <summary>
/// Base of the requests that views and panels are opened with; each view reads its own request
/// type through Request, so the base holds nothing.
/// </summary>
public abstract class UIRequest
{
}
