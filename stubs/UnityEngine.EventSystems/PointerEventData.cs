// Stand-in for UnityEngine.EventSystems.PointerEventData: what a pointer event carries.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        /// <summary>
        /// BaseEventData here drops eventSystem, which Unity's keeps.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public int clickCount { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }
}
