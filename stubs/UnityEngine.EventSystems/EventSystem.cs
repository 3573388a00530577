// Stand-in for UnityEngine.EventSystems.EventSystem: the current event system and its selection.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // The last enabled event system, as in the engine; null while none is enabled.
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        protected override void OnEnable() { current = this; }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
