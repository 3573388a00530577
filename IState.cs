/// <summary>
/// Contract for a state with enter, exit and update hooks; IsDone defaults to false.
/// </summary>
public interface IState
{
    public bool IsDone => false;

    void OnEnter();
    void OnExit();
    void OnUpdate();
}
