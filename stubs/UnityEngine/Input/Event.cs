// Stand-in for UnityEngine.Event (IMGUI event): the mouse position in GUI coordinates.
namespace UnityEngine
{
    public class Event
    {
        /// <summary>Top-left origin, y down, as the GUI measures it.</summary>
        public Vector2 mousePosition;

        public static Event current => new Event { mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };
    }
}
