/// <summary>
/// Told by ObjectState after activation and just before deactivation.
/// </summary>
public interface IPoolObjectHandler
{
    void OnTakeOut();
    void OnPutBack();
}
