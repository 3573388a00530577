/// <summary>
/// One behavior of a unit. AnimalHandler updates every handler each tick, then executes them from
/// the highest ExecutePriority down until one does not return Fail.
/// </summary>
public interface IUnitBehaviorHandler
{
    ExecutePriority ExecutePriority { get; }
    void Update();
    ExecuteStatus Execute();
}
