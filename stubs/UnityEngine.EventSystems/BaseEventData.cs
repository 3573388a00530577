// Stand-in for UnityEngine.EventSystems.BaseEventData: event data raised through an event system.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
}
