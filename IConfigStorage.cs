/// <summary>
/// A holder of config tables that can be asked to refresh what it stores.
/// </summary>
public interface IConfigStorage
{
    void RefreshStorage();
}
