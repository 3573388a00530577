// Stand-in for UnityEngine.Events.UnityAction delegates (engine UI events).
namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
}
