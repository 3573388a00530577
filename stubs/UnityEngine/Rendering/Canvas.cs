// Stand-in for UnityEngine.Canvas: keeps the camera its UI is drawn for.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] Camera m_Camera;

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    }
}
