// Stand-in for UnityEngine.CanvasRenderer: the component a UI graphic draws through (nothing is drawn here).
namespace UnityEngine
{
    public class CanvasRenderer : Component
    {
    }
}
